using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using Newtonsoft.Json.Linq;
using RG.WPF.Math.Controls.Model;
using RG.WPF.Math.Controls.Tool;
using Xunit;

namespace Math.Tests
{
    /// <summary>
    /// NetPadWebInterfaces against an HttpListener on 127.0.0.1: before Constants is first read, the program folder's
    /// Config\config.ini points the data folder at a temp folder whose iibMate.ini sets BaseService to the listener.
    /// Constants.BaseUrl is https://BaseService; the test then re-points the client with SetSevice, as the program does
    /// when the service changes, at the same host over plain http.
    /// </summary>
    public class NetPadTests : IDisposable
    {
        private static readonly int Port;
        private static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "MathTests" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener listener = new HttpListener();

        static NetPadTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string local = AppDomain.CurrentDomain.BaseDirectory;
            FileUtil.WriteSysIni(new Dictionary<string, string> { { "DataFolder", DataFolder } }, Path.Combine(local, "Config", "config.ini"), "Default");
            FileUtil.WriteSysIni(new Dictionary<string, string> { { "BaseService", "127.0.0.1:" + Port } }, Path.Combine(DataFolder, "Config", "iibMate.ini"), "Default");
            Assert.Equal(new Uri($"https://127.0.0.1:{Port}"), NetPadWebInterfaces.Main.MainClient.BaseAddress);
            NetPadWebInterfaces.Main.SetSevice(Constants.BaseUrl.Replace("https://", "http://"));
        }

        public NetPadTests()
        {
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>
        /// Answers one request with the given status and body, and returns its path and query.
        /// </summary>
        private Task<string> Serve(int status, string body)
        {
            return Task.Run(() =>
            {
                var context = listener.GetContext();
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                return context.Request.Url.PathAndQuery;
            });
        }

        private static string Node(string id, string name, int isParent, int works, params string[] children)
        {
            return $"{{\"id\":\"{id}\",\"name\":\"{name}\",\"parent_id\":\"0\",\"is_parent\":{isParent},\"works_count\":{works},\"childrens\":[{string.Join(",", children)}]}}";
        }

        [Fact]
        public async Task GetAssorts_TreeKeepsParentTopicsWithWorks_UnderKnowledgeGradeMath()
        {
            string math = Node("3", "数学", 1, 9,
                Node("10", "函数", 1, 5, Node("101", "一次函数", 1, 2), Node("102", "无作品", 1, 0), Node("103", "叶子", 0, 3)),
                Node("11", "没有下级", 0, 4, Node("111", "x", 1, 1)),
                Node("12", "没有作品", 1, 0, Node("121", "y", 1, 1)),
                Node("13", "几何", 1, 1, Node("131", "三角形", 1, 1, Node("1311", "更深", 1, 1))));
            string content = "[" + Node("1", "知识点", 1, 9, Node("2", "初中", 1, 9, math, Node("4", "物理", 1, 9, Node("40", "力", 1, 1))),
                Node("5", "小学", 1, 9, Node("6", "数学", 1, 9, Node("60", "加法", 1, 1)))) + "," + Node("7", "教材", 1, 9, Node("2", "初中", 1, 9)) + "]";
            var request = Serve(200, "{\"response\":{\"content\":" + content + "}}");

            // as MathSearchControl.getClass reads the answer
            string result = await NetPadWebInterfaces.Main.GetAssorts();
            var listClass = JObject.Parse(result)["response"]["content"].ToObject<List<ClassModel>>();
            ObservableCollection<ClassModel> tree = ClassModel.GetMathTree(listClass, "初中");

            Assert.Equal("/netpad/getAssorts", await request);
            Assert.Equal(new[] { "10", "13" }, tree.Select(c => c.Id));
            Assert.All(tree, c => Assert.True(c.IsHeader));
            Assert.Equal(new[] { "101" }, tree[0].Childrens.Select(c => c.Id));
            Assert.Equal("三角形", tree[1].Childrens.Single().Name);
            Assert.Null(tree[1].Childrens.Single().Childrens);
            // the parsed model keeps its own children
            Assert.Equal(3, listClass[0].Childrens[0].Childrens[0].Childrens[0].Childrens.Count);
        }

        [Fact]
        public async Task GetAssortsResource_AsksOnePage_AndListsItsResources()
        {
            var request = Serve(200, "{\"response\":{\"content\":{\"data\":[{\"id\":42,\"heading\":\"勾股定理\"}]}}}");

            string result = await NetPadWebInterfaces.Main.GetAssortsResource("10", 1, 100);
            var list = JObject.Parse(result)["response"]["content"]["data"].ToObject<ObservableCollection<ResourceModel>>();

            Assert.Equal("/netpad/getAssortsResource?id=10&page=1&size=100", await request);
            Assert.Equal(42, list.Single().Id);
            Assert.Equal("勾股定理", list.Single().Heading);
        }

        [Fact]
        public async Task GetCode_ReadsTheCode_AndIsNullWhenTheServiceFails()
        {
            var request = Serve(200, "{\"response\":{\"content\":{\"code\":\"c0de\"}}}");
            Assert.Equal("c0de", await NetPadWebInterfaces.Main.GetCode());
            Assert.Equal("/netpad/getCode", await request);

            request = Serve(500, "{}");
            Assert.Null(await NetPadWebInterfaces.Main.GetCode());
            await request;
        }
    }
}
