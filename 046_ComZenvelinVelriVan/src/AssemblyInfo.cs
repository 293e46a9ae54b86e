using System.Runtime.CompilerServices;

// 测试直接创建内部的消息任务(PipeMsgTask)
[assembly: InternalsVisibleTo("VelriVan.Tests")]
