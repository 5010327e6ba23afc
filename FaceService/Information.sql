-- Information.db 的表结构(程序启动时若数据库不存在则按此创建)
-- RecordMessage.UploadState 由 UpdateOnlineLogical.AddColumn() 在启动时添加

CREATE TABLE CommunityMessage (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    XqId INTEGER,
    XqName TEXT,
    XqPwd TEXT,
    LogoUrl TEXT,
    isNew INTEGER,
    isUFace INTEGER,
    Isenables INTEGER,
    Isqrcode INTEGER
);

CREATE TABLE UnitMessage (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    DtId INTEGER,
    BuildingNum TEXT,
    UnitNum TEXT,
    Control TEXT,
    XqId INTEGER,
    DtType TEXT
);

CREATE TABLE EquipmentMessage (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    DtId INTEGER,
    DtMacID INTEGER,
    UnitType INTEGER,
    IPAddress TEXT,
    MacCode TEXT,
    OnlineStatus TEXT,
    InitStatus INTEGER,
    Status INTEGER,
    UpdateTime TEXT,
    EquipmentType INTEGER,
    UserName TEXT,
    PassWord TEXT,
    Session TEXT,
    DNS TEXT,
    Gateway TEXT,
    Pwd TEXT,
    SSID TEXT
);

CREATE TABLE EquipmentSyncMessage (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    EquipmentId INTEGER,
    UserId TEXT,
    SyncStatus INTEGER,
    SyncTime DATETIME,
    FaceID TEXT
);

CREATE TABLE UserMessage (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    UserId INTEGER,
    True_Name TEXT,
    FaceUrl TEXT,
    XqId INTEGER,
    DtId INTEGER,
    Lcqx TEXT,
    ActiveDate TEXT,
    ActiveTime_Star TEXT,
    ActiveTime_End TEXT,
    Call_Method INTEGER,
    IsVisit INTEGER,
    VisiterGuid TEXT,
    State INTEGER
);

CREATE TABLE RecordMessage (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    UserID TEXT,
    RecordTime TEXT,
    DtmacId INTEGER,
    MacCode TEXT
);

CREATE TABLE OptionMessage (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    OptionMsg TEXT,
    OptionType TEXT,
    OptionTime DATETIME
);

-- 二维码梯控(列顺序即 MyService 中 insert into device values(...) 的顺序)
CREATE TABLE device (
    id INTEGER,
    num INTEGER,
    DtMacID INTEGER,
    name TEXT,
    bluetoothmac TEXT,
    fingermac1 TEXT,
    fingermac2 TEXT,
    ltype TEXT
);

CREATE TABLE accessrecords (
    id INTEGER,
    ltype INTEGER,
    mac TEXT,
    dtid INTEGER,
    dtmacid INTEGER,
    pos INTEGER,
    ltype2 INTEGER,
    time TEXT,
    CountNum INTEGER
);

-- 列顺序即 MyService 中 insert into qrcoderecords values(...) 的顺序
CREATE TABLE qrcoderecords (
    turns INTEGER,
    number INTEGER,
    total INTEGER,
    remaining INTEGER,
    EndTime TEXT
);

CREATE TABLE VisitoCountRecord (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    Circle INTEGER,
    Indexs INTEGER,
    IPAddress TEXT,
    CountNum INTEGER
);

CREATE VIEW V_Equipmentmessage AS
SELECT e.Id, u.BuildingNum || '-' || u.UnitNum AS UnitName, e.IPAddress, e.MacCode, e.OnlineStatus,
       e.DtId, e.InitStatus, e.UpdateTime, CAST(e.UnitType AS TEXT) AS UnitType,
       CAST(e.EquipmentType AS TEXT) AS EquipmentType, e.Session, e.UserName, e.PassWord
FROM EquipmentMessage e LEFT JOIN UnitMessage u ON u.DtId = e.DtId;

CREATE VIEW V_UsersMessage AS
SELECT m.Id, m.XqId, m.DtId AS Dtid, CAST(m.UserId AS TEXT) AS UserId, m.FaceUrl, m.True_Name,
       u.BuildingNum || '-' || u.UnitNum AS Unit, m.Lcqx, m.ActiveDate,
       m.ActiveTime_Star || '-' || m.ActiveTime_End AS ActiveTime, CAST(m.Call_Method AS TEXT) AS Call_Method, m.State
FROM UserMessage m LEFT JOIN UnitMessage u ON u.DtId = m.DtId;

CREATE VIEW V_User_Equ_RecordMessage AS
SELECT r.Id, (SELECT m.True_Name FROM UserMessage m WHERE CAST(m.UserId AS TEXT) = r.UserID OR m.VisiterGuid = r.UserID LIMIT 1) AS True_Name,
       u.BuildingNum || '-' || u.UnitNum AS UnitName, r.MacCode, e.OnlineStatus, r.RecordTime
FROM RecordMessage r
LEFT JOIN EquipmentMessage e ON e.Id = (SELECT Id FROM EquipmentMessage WHERE MacCode = r.MacCode LIMIT 1)
LEFT JOIN UnitMessage u ON u.DtId = e.DtId;
