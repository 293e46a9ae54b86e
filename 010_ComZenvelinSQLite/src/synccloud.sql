-- synccloud.db 模板（版本 12）：EvlaTo 新建或重建数据库时执行。列名与 Model 里的属性同名。
CREATE TABLE Version (version INTEGER);
INSERT INTO Version (version) VALUES (12);

CREATE TABLE UserInfo (
    localId INTEGER PRIMARY KEY AUTOINCREMENT,
    Id INTEGER,
    UserName TEXT,
    Name TEXT,
    Phone TEXT,
    LoginTime TEXT,
    IsRemember BOOLEAN,
    IsAutoLogin BOOLEAN,
    Pwd TEXT,
    Token TEXT
);

CREATE TABLE CloudFile (
    localId INTEGER PRIMARY KEY AUTOINCREMENT,
    Id INTEGER,
    UserId INTEGER,
    Name TEXT,
    IsDir BOOLEAN,
    FileSize INTEGER,
    LastModifiedDate INTEGER,
    ThumbnailAdress TEXT,
    PreviewAddress TEXT,
    Md5 TEXT,
    HasSync INTEGER,
    ActualPath TEXT,
    ParentId INTEGER,
    UploadId TEXT
);

CREATE TABLE MqttMsg (
    localId INTEGER PRIMARY KEY AUTOINCREMENT,
    Id INTEGER,
    UserId TEXT,
    MessageId TEXT,
    MessageType TEXT,
    MessageJson TEXT,
    CommandType INTEGER,
    PushTopic TEXT
);

CREATE TABLE QuickLogin (
    localId INTEGER PRIMARY KEY AUTOINCREMENT,
    Id INTEGER,
    Phone TEXT,
    Token TEXT,
    RefreshToken TEXT,
    LoginTime TEXT,
    TokenExpirationTime INTEGER,
    RefreshTokenExpirationTime INTEGER
);
