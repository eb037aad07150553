CREATE TABLE WF_StepUser (
    ID INTEGER IDENTITY(1,1) PRIMARY KEY,
    FlowID INT,
    StepID INT,
    UserID INT,
    UserType INT,
    UserRange INT,
    CreateUserID INT
);
CREATE TABLE System_Users (
    UserID INT PRIMARY KEY,
    UserName NVARCHAR(50),
    UserStatus INT,
    IsDifficulty INT,
    Asign NVARCHAR(50),
    Business INT,
    DepartmentID INT
);
CREATE TABLE System_ParamValue (
    ParamTypeID VARCHAR(20),
    ParamValue VARCHAR(50),
    ParamValueName NVARCHAR(50)
);
CREATE TABLE WF_SubProgress (
    SubProgressID INT,
    ProgressID INT,
    FlowID INT,
    StepID INT,
    UserID INT
);
CREATE TABLE WF_ProgressUser (
    ProgressID INT,
    SubProgressID INT,
    FlowID INT,
    StepID INT,
    UserID INT
);
CREATE TABLE WF_FlowStep (
    FlowID INT,
    StepID INT
);
CREATE TABLE CRM_HouseInfo (
    ID INT PRIMARY KEY,
    AncestorID VARCHAR(500)
);
CREATE TABLE CRM_OperatorHouse (
    OperatorCode INT,
    HouseID INT,
    AncestorID VARCHAR(500)
);
CREATE TABLE System_UserDepartment (
    UserID INT,
    BusinessID INT
);
CREATE TABLE System_Department (
    DepartmentID INT PRIMARY KEY,
    AncestorName NVARCHAR(200)
);
CREATE TABLE SR_UserWorkload_Summary (
    UserID INT,
    ProcessingCount INT,
    WaitProcessCount INT
);
CREATE TABLE SR_UserDayWorkload_Summary (
    UserID INT,
    ProcessedCount INT,
    SummaryDateTime DATETIME
);
