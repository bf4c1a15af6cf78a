-- The teaching-evaluation database (T-SQL, batches separated by GO), with its seed rows.
-- The administrator Admin signs in with the password admin123 (stored as DESEncrypt.Encrypt gives it).

create table UserInfo (
    UserID int identity(1,1) primary key,
    LoginID varchar(30) not null,
    Pwd varchar(32) not null,
    UserName varchar(30),
    Phone varchar(30),
    Remark varchar(50),
    Type tinyint not null,
    State tinyint not null,
    MessState varchar(50),
    CreateUserID int not null,
    CreateDate date not null
);
create table ClassInfo (
    ClassID int identity(1,1) primary key,
    ClassName varchar(30) not null,
    ClassType varchar(30) not null,
    Remark varchar(200),
    CreateUserID int not null,
    CreateDate date not null
);
create table SubjectInfo (
    SubID int identity(1,1) primary key,
    SubName varchar(30) not null,
    Remark varchar(50),
    CreateUserID int not null,
    CreateDate date not null
);
create table TeachInfo (
    TeachID int identity(1,1) primary key,
    TeachName varchar(30) not null,
    Phone varchar(30),
    Remark varchar(50),
    CreateUserID int not null,
    CreateDate date not null
);
create table ClassSub (
    ClassID int not null,
    SubID int not null,
    TeachID int not null,
    primary key (ClassID, SubID)
);
create table ClassUser (
    ClassID int not null,
    UserID int not null,
    primary key (ClassID, UserID)
);
create table TempInfo (
    TempID int identity(1,1) primary key,
    ObjType varchar(30) not null,
    TitleText varchar(300) not null,
    QuesType varchar(30) not null,
    Opt1 varchar(100),
    Sco1 int not null default 0,
    Opt2 varchar(100),
    Sco2 int not null default 0,
    Opt3 varchar(100),
    Sco3 int not null default 0,
    Opt4 varchar(100),
    Sco4 int not null default 0,
    CreateUserID int not null,
    CreateDate date not null
);
create table ClassScore (
    ScoreID int identity(1,1) primary key,
    ClassID int not null,
    SubID int not null,
    UserID int not null,
    Score decimal(18,2) not null,
    State tinyint not null,
    CreateDate date not null
);
create table UserAnswer (
    AnswerID int identity(1,1) primary key,
    ClassID int not null,
    SubID int not null,
    UserID int not null,
    TempID int not null,
    UserOpt1 varchar(30),
    UserSco1 int not null default 0,
    UserOpt2 varchar(30),
    UserSco2 int not null default 0,
    UserOpt3 varchar(30),
    UserSco3 int not null default 0,
    UserOpt4 varchar(30),
    UserSco4 int not null default 0,
    UserAdvice varchar(1000)
);
create table MenuInfo (
    MenuID int identity(1,1) primary key,
    ParentID int not null,
    MenuName varchar(20) not null,
    Type tinyint not null,
    Link varchar(100),
    Icon varchar(50),
    State tinyint not null,
    Sort int not null,
    CreateUserID int not null,
    CreateDate date not null
);
create table RoleInfo (
    RoleID int identity(1,1) primary key,
    RoleName varchar(30) not null,
    Remark varchar(50),
    CreateUserID int not null,
    CreateDate date not null
);
create table RoleUser (
    RoleID int not null,
    UserID int not null,
    primary key (RoleID, UserID)
);
create table RoleMenu (
    RoleID int not null,
    MenuID int not null,
    primary key (RoleID, MenuID)
);
create table UserMenu (
    UserID int not null,
    MenuID int not null,
    primary key (UserID, MenuID)
);
create table SystemSet (
    Item varchar(50) primary key,
    Col1 varchar(200),
    Col2 varchar(200),
    Col3 varchar(400),
    CreateUserID int not null
);
create table OperLog (
    LogID int identity(1,1) primary key,
    UserID int not null,
    LoginID varchar(30),
    MenuName varchar(50),
    OperType tinyint not null,
    Describe varchar(500),
    IP varchar(50),
    OperDate datetime not null
);
create table Department (
    DeptID int identity(1,1) primary key,
    ParentID int not null,
    DeptName varchar(50) not null,
    Remark varchar(200)
);
create table DictKey (
    KeyID int identity(1,1) primary key,
    KeyName varchar(50) not null
);
create table DictValue (
    ValueID int identity(1,1) primary key,
    KeyID int not null,
    ValueName varchar(50) not null,
    Remark varchar(200)
);
create table Notice (
    NoticeID int identity(1,1) primary key,
    Title varchar(100) not null,
    Content varchar(max),
    CreateUserID int not null,
    CreateDate datetime not null
);
GO

insert into UserInfo(LoginID,Pwd,UserName,Phone,Remark,Type,State,MessState,CreateUserID,CreateDate)
values ('Admin','juRf6J3JsFiArzkCKb2c0g==','系统管理员','','',1,1,null,1,getdate());

insert into RoleInfo(RoleName,Remark,CreateUserID,CreateDate) values ('系统管理员','',1,getdate());
insert into RoleInfo(RoleName,Remark,CreateUserID,CreateDate) values ('教师帐号','',1,getdate());
insert into RoleUser(RoleID,UserID) values (1,1);

insert into MenuInfo(ParentID,MenuName,Type,Link,Icon,State,Sort,CreateUserID,CreateDate) values (0,'基础数据',1,'','layui-icon layui-icon-template-1',1,1,1,getdate());
insert into MenuInfo(ParentID,MenuName,Type,Link,Icon,State,Sort,CreateUserID,CreateDate) values (0,'评价查询',1,'','layui-icon layui-icon-chart',1,2,1,getdate());
insert into MenuInfo(ParentID,MenuName,Type,Link,Icon,State,Sort,CreateUserID,CreateDate) values (0,'系统管理',1,'','layui-icon layui-icon-set',1,3,1,getdate());
insert into MenuInfo(ParentID,MenuName,Type,Link,Icon,State,Sort,CreateUserID,CreateDate) values (1,'学生管理',1,'/User/Index','layui-icon layui-icon-username',1,11,1,getdate());
insert into MenuInfo(ParentID,MenuName,Type,Link,Icon,State,Sort,CreateUserID,CreateDate) values (1,'教师管理',1,'/Teach/Index','layui-icon layui-icon-user',1,12,1,getdate());
insert into MenuInfo(ParentID,MenuName,Type,Link,Icon,State,Sort,CreateUserID,CreateDate) values (1,'班级管理',1,'/Class/Index','layui-icon layui-icon-group',1,13,1,getdate());
insert into MenuInfo(ParentID,MenuName,Type,Link,Icon,State,Sort,CreateUserID,CreateDate) values (1,'科目管理',1,'/Subject/Index','layui-icon layui-icon-read',1,14,1,getdate());
insert into MenuInfo(ParentID,MenuName,Type,Link,Icon,State,Sort,CreateUserID,CreateDate) values (1,'题库管理',1,'/Temp/Index','layui-icon layui-icon-form',1,15,1,getdate());
insert into MenuInfo(ParentID,MenuName,Type,Link,Icon,State,Sort,CreateUserID,CreateDate) values (2,'学生评价查询',1,'/UserQry/Index','layui-icon layui-icon-username',1,21,1,getdate());
insert into MenuInfo(ParentID,MenuName,Type,Link,Icon,State,Sort,CreateUserID,CreateDate) values (2,'教师评价查询',1,'/TeachQry/Index','layui-icon layui-icon-user',1,22,1,getdate());
insert into MenuInfo(ParentID,MenuName,Type,Link,Icon,State,Sort,CreateUserID,CreateDate) values (2,'班级完成情况',1,'/ClassQry/Index','layui-icon layui-icon-group',1,23,1,getdate());
insert into MenuInfo(ParentID,MenuName,Type,Link,Icon,State,Sort,CreateUserID,CreateDate) values (3,'菜单管理',1,'/Menu/Index','layui-icon layui-icon-menu-fill',1,31,1,getdate());
insert into MenuInfo(ParentID,MenuName,Type,Link,Icon,State,Sort,CreateUserID,CreateDate) values (3,'角色管理',1,'/Role/Index','layui-icon layui-icon-friends',1,32,1,getdate());
insert into MenuInfo(ParentID,MenuName,Type,Link,Icon,State,Sort,CreateUserID,CreateDate) values (3,'操作日志',1,'/OperLog/Index','layui-icon layui-icon-log',1,33,1,getdate());
insert into MenuInfo(ParentID,MenuName,Type,Link,Icon,State,Sort,CreateUserID,CreateDate) values (3,'短信设置',1,'/Mess/Edit','layui-icon layui-icon-dialogue',1,34,1,getdate());
insert into MenuInfo(ParentID,MenuName,Type,Link,Icon,State,Sort,CreateUserID,CreateDate) values (3,'软件注册',1,'/Regist/Edit','layui-icon layui-icon-key',1,35,1,getdate());
insert into MenuInfo(ParentID,MenuName,Type,Link,Icon,State,Sort,CreateUserID,CreateDate) values (3,'帮助',1,'/Help/Index','layui-icon layui-icon-help',1,36,1,getdate());
insert into RoleMenu(RoleID,MenuID) select 1,MenuID from MenuInfo;

insert into DictKey(KeyName) values ('班级类型');
insert into DictKey(KeyName) values ('评价对象');
insert into DictKey(KeyName) values ('题型');

insert into SystemSet(Item,Col1,Col2,Col3,CreateUserID) values ('SoftReg','','','',1);
insert into SystemSet(Item,Col1,Col2,Col3,CreateUserID) values ('MessSet','teacheval','5e1f0c2a9b7d4e83','您的评价系统帐号为[LoginID]，密码为[Pwd]，请登录后修改密码。',1);
GO
