-- 英汉词典库 ecdict.db（Constants.ECDictDbFile，程序目录下，随安装程序提供）中 BLLECDict 读的表
CREATE TABLE IF NOT EXISTS ECDict (
    ID INTEGER PRIMARY KEY,
    -- 单词或词组，词组中的词以空格分隔
    Word TEXT NOT NULL UNIQUE,
    -- 音标
    Phonetic TEXT,
    -- 中文释义，每个词性一行
    Translation TEXT,
    -- 近义词，以逗号分隔
    Synonym TEXT
);
