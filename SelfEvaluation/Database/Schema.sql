-- SelfEvalDb: tables used by the Fluent NHibernate mappings and by the raw SQL of the web
-- application and of the Partners, Galrovia, Priraria and Elrerex plugins, and the two stored
-- procedures the user queries call. Names under [partners]. or [priraria]. are these same tables.
-- Load this file first, then FirstAdministrator.sql.

CREATE TABLE Departments (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name nvarchar(255) NULL,
    Active bit NOT NULL
)
GO

CREATE TABLE Divisions (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name nvarchar(255) NULL,
    Active bit NOT NULL,
    DepartmentId int NULL REFERENCES Departments (Id)
)
GO

CREATE TABLE Subdivisions (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name nvarchar(255) NULL,
    Active bit NOT NULL,
    DivisionId int NULL REFERENCES Divisions (Id)
)
GO

CREATE TABLE Users (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Login nvarchar(255) NOT NULL,
    PartnersUser nvarchar(255) NULL,
    PasswordHash nvarchar(255) NULL,
    Email nvarchar(255) NULL,
    FirstName nvarchar(255) NULL,
    MiddleName nvarchar(255) NULL,
    LastName nvarchar(255) NULL,
    EmployeeNumber nvarchar(255) NULL,
    UserType nvarchar(255) NOT NULL,
    CanBeLinkedUser bit NOT NULL DEFAULT 0,
    CanAssumeDelegateRole bit NOT NULL DEFAULT 0,
    AbbreviatedReview bit NOT NULL DEFAULT 0,
    EvaluationRequired nvarchar(255) NULL,
    EvaluationNotRequiredReason nvarchar(255) NULL,
    EvaluationNotRequiredOther nvarchar(255) NULL,
    SecondaryEvaluationRequired nvarchar(255) NULL,
    SecondaryEvaluationNotRequiredReason nvarchar(255) NULL,
    SecondaryEvaluationNotRequiredOther nvarchar(255) NULL,
    ResearchOnly bit NOT NULL DEFAULT 0,
    ExcludeFromWorkflow bit NOT NULL DEFAULT 0,
    ExcludeFromReminders bit NOT NULL DEFAULT 0,
    HospitalTitlePrefix nvarchar(255) NULL,
    HospitalTitle nvarchar(255) NULL,
    ElrerexTitle nvarchar(255) NULL,
    TorrelioRank nvarchar(255) NULL,
    HmsRank nvarchar(255) NULL,
    HospitalEffectiveDate datetime NULL,
    HospitalInactiveDate datetime NULL,
    MedicalSchoolTitlePrefix nvarchar(255) NULL,
    MedicalSchoolTitle nvarchar(255) NULL,
    MedicalSchoolEffectiveDate datetime NULL,
    MedicalSchoolInactiveDate datetime NULL,
    YearsInRank int NULL,
    DepartmentId int NULL REFERENCES Departments (Id),
    PrimaryDivisionId int NULL REFERENCES Divisions (Id),
    PrimarySubdivisionId int NULL REFERENCES Subdivisions (Id),
    PrimaryDelegateId int NULL REFERENCES Users (Id),
    SecondaryDivisionId int NULL REFERENCES Divisions (Id),
    SecondarySubdivisionId int NULL REFERENCES Subdivisions (Id),
    SecondaryDelegateId int NULL REFERENCES Users (Id),
    ClinicalDivisionId int NULL REFERENCES Divisions (Id),
    AlterEgoId int NULL REFERENCES Users (Id)
)
GO

CREATE TABLE AdministratorAssignments (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserId int NULL REFERENCES Users (Id),
    DepartmentId int NULL REFERENCES Departments (Id),
    DivisionId int NULL REFERENCES Divisions (Id),
    SubdivisionId int NULL REFERENCES Subdivisions (Id)
)
GO

CREATE TABLE WorkflowSteps (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    WorkflowType nvarchar(255) NULL,
    Position int NOT NULL,
    WorkflowUserId int NULL REFERENCES Users (Id),
    StepUserId int NULL REFERENCES Users (Id)
)
GO

CREATE TABLE Titles (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Text nvarchar(255) NULL,
    TitleType nvarchar(255) NULL
)
GO

CREATE TABLE Evaluations (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Year int NULL,
    ReviewType nvarchar(255) NULL,
    Status nvarchar(255) NULL,
    LastFormScopeUniqueId int NOT NULL,
    DepartmentId int NULL REFERENCES Departments (Id)
)
GO

CREATE TABLE FormObjects (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ObjectType nvarchar(255) NOT NULL,
    ObjectKey nvarchar(255) NULL,
    Position int NOT NULL,
    EvaluationId int NULL REFERENCES Evaluations (Id),
    PropertiesJson nvarchar(max) NULL,
    DetailsObjectId int NULL REFERENCES FormObjects (Id)
)
GO

CREATE TABLE FormFields (
    FieldId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FieldType nvarchar(255) NOT NULL,
    [Key] nvarchar(255) NULL,
    Name nvarchar(255) NULL,
    Position int NOT NULL,
    ObjectId int NULL REFERENCES FormObjects (Id),
    Properties nvarchar(max) NULL
)
GO

CREATE TABLE Choices (
    ChoiceId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FieldId int NULL REFERENCES FormFields (FieldId),
    Text nvarchar(max) NULL,
    Position int NOT NULL,
    Active bit NOT NULL
)
GO

CREATE TABLE FormFiles (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Filename nvarchar(255) NULL,
    Extension nvarchar(255) NULL,
    Type nvarchar(255) NULL,
    Size int NOT NULL,
    Data varbinary(max) NULL,
    CreatedAt datetime NOT NULL,
    UpdatedAt datetime NOT NULL
)
GO

CREATE TABLE Responses (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ResponseType nvarchar(255) NULL,
    Status nvarchar(255) NULL,
    CvFileName nvarchar(255) NULL,
    CvStatus nvarchar(255) NOT NULL DEFAULT 'None',
    WorkflowPosition int NULL,
    WorkflowTask nvarchar(255) NULL,
    ShownAutoSaveMessage bit NOT NULL DEFAULT 0,
    HospitalTitle nvarchar(255) NULL,
    MedicalSchoolTitle nvarchar(255) NULL,
    Department nvarchar(255) NULL,
    DepartmentChairFirstName nvarchar(255) NULL,
    DepartmentChairLastName nvarchar(255) NULL,
    Division nvarchar(255) NULL,
    DivisionChiefFirstName nvarchar(255) NULL,
    DivisionChiefLastName nvarchar(255) NULL,
    Subdivision nvarchar(255) NULL,
    DelegateFirstName nvarchar(255) NULL,
    DelegateLastName nvarchar(255) NULL,
    ClinicalDivision nvarchar(255) NULL,
    HospitalEffectiveDate datetime NULL,
    HospitalInactiveDate datetime NULL,
    MedicalSchoolEffectiveDate datetime NULL,
    MedicalSchoolInactiveDate datetime NULL,
    YearsInRank int NULL,
    MeetingDate datetime NULL,
    OppeClinicalCredentials bit NULL,
    OppeQualityAssessed bit NULL,
    OppeIssuesDiscussed bit NULL,
    OppeComments nvarchar(max) NULL,
    OppeReviewer nvarchar(255) NULL,
    OppeReviewDate datetime NULL,
    SubmittedAt datetime NULL,
    CompletedAt datetime NULL,
    EvaluationId int NULL REFERENCES Evaluations (Id),
    UserId int NULL REFERENCES Users (Id)
)
GO

CREATE TABLE CvFiles (
    ResponseId int NOT NULL PRIMARY KEY REFERENCES Responses (Id),
    Filename nvarchar(255) NULL,
    Extension nvarchar(255) NULL,
    Type nvarchar(255) NULL,
    Size int NOT NULL,
    Data varbinary(max) NULL,
    CreatedAt datetime NOT NULL,
    UpdatedAt datetime NOT NULL
)
GO

CREATE TABLE ResponseAddenda (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ResponseId int NULL REFERENCES Responses (Id),
    Filename nvarchar(255) NULL,
    Extension nvarchar(255) NULL,
    Type nvarchar(255) NULL,
    Size int NOT NULL,
    Data varbinary(max) NULL,
    CreatedAt datetime NOT NULL,
    UpdatedAt datetime NOT NULL
)
GO

CREATE TABLE ResponseValues (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ResponseId int NULL REFERENCES Responses (Id),
    FieldId int NULL REFERENCES FormFields (FieldId),
    FormObjectId int NULL REFERENCES FormObjects (Id),
    EvaluationId int NULL REFERENCES Evaluations (Id),
    BoolValue bit NULL,
    IntValue int NULL,
    ChoiceId int NULL REFERENCES Choices (ChoiceId),
    StringValue nvarchar(max) NULL,
    DateTimeValue datetime NULL
)
GO

CREATE TABLE ResponseAttachments (
    ResponseValueId int NOT NULL PRIMARY KEY REFERENCES ResponseValues (Id),
    Filename nvarchar(255) NULL,
    Extension nvarchar(255) NULL,
    Type nvarchar(255) NULL,
    Size int NOT NULL,
    Data varbinary(max) NULL,
    CreatedAt datetime NOT NULL,
    UpdatedAt datetime NOT NULL
)
GO

CREATE TABLE Assessments (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AnswerToQuestion01 nvarchar(max) NULL,
    AnswerToQuestion02 nvarchar(max) NULL,
    AnswerToQuestion03 nvarchar(max) NULL,
    CreatedOn datetime NULL,
    ModifiedOn datetime NULL,
    ResponseId int NULL REFERENCES Responses (Id),
    UserId int NULL REFERENCES Users (Id)
)
GO

CREATE TABLE AssessmentValues (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AssessmentId int NULL REFERENCES Assessments (Id),
    FieldId int NULL REFERENCES FormFields (FieldId),
    FormObjectId int NULL REFERENCES FormObjects (Id),
    EvaluationId int NULL REFERENCES Evaluations (Id),
    BoolValue bit NULL,
    IntValue int NULL,
    ChoiceId int NULL REFERENCES Choices (ChoiceId),
    StringValue nvarchar(max) NULL,
    DateTimeValue datetime NULL
)
GO

CREATE TABLE AssessmentAttachments (
    AssessmentValueId int NOT NULL PRIMARY KEY REFERENCES AssessmentValues (Id),
    Filename nvarchar(255) NULL,
    Extension nvarchar(255) NULL,
    Type nvarchar(255) NULL,
    Size int NOT NULL,
    Data varbinary(max) NULL,
    CreatedAt datetime NOT NULL,
    UpdatedAt datetime NOT NULL
)
GO

CREATE TABLE Comments (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Direction int NOT NULL DEFAULT 0,
    Status int NOT NULL DEFAULT 0,
    Text nvarchar(max) NULL,
    VisibleToFacultyMember bit NOT NULL DEFAULT 0,
    CreatedOn datetime NULL,
    ModifiedOn datetime NULL,
    ResponseId int NULL REFERENCES Responses (Id),
    UserId int NULL REFERENCES Users (Id)
)
GO

CREATE TABLE CommentRevisions (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Status int NOT NULL,
    Direction int NOT NULL,
    Text nvarchar(max) NULL,
    VisibleToFacultyMember bit NOT NULL,
    Timestamp datetime NULL,
    CommentId int NULL REFERENCES Comments (Id),
    ResponseId int NULL REFERENCES Responses (Id),
    UserId int NULL REFERENCES Users (Id)
)
GO

CREATE TABLE WorkflowActions (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Action nvarchar(255) NULL,
    Timestamp datetime NULL,
    ResponseId int NULL REFERENCES Responses (Id),
    ActingUserId int NULL REFERENCES Users (Id),
    TargetUserId int NULL REFERENCES Users (Id)
)
GO

CREATE TABLE WorkflowTasks (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Task nvarchar(255) NULL,
    CreatedOn datetime NULL,
    CompletedOn datetime NULL,
    ResponseId int NULL REFERENCES Responses (Id),
    FromUserId int NULL REFERENCES Users (Id),
    ToUserId int NULL REFERENCES Users (Id)
)
GO

CREATE TABLE EmailTemplates (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Key] nvarchar(255) NULL,
    Text nvarchar(max) NULL
)
GO

CREATE TABLE ReminderTemplates (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Type nvarchar(255) NULL,
    Subject nvarchar(255) NULL,
    Body nvarchar(max) NULL,
    Active bit NOT NULL,
    CreatedAt datetime NULL,
    UpdatedAt datetime NULL
)
GO

CREATE TABLE AuditEntries (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserId int NULL REFERENCES Users (Id),
    Action nvarchar(255) NULL,
    Timestamp datetime NULL,
    Data nvarchar(max) NULL
)
GO

CREATE TABLE Answers (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ResponseId int NULL REFERENCES Responses (Id)
)
GO

CREATE TABLE user_clinical_divisions (
    UserId int NOT NULL PRIMARY KEY REFERENCES Users (Id),
    SELFEVAL_VERSION nvarchar(255) NULL,
    CAPS_VERSION nvarchar(255) NULL,
    MDSTAFF_VERSION nvarchar(255) NULL,
    STATUS nvarchar(255) NULL,
    LAST_CHANGE datetime NULL
)
GO

-- Fills the caller's #Superiors (UserId, SubordinateId, RelativeLevel) with the chain of
-- primary delegates above @userId: level 1 is the user's primary delegate, level 2 that
-- delegate's primary delegate, and so on. SubordinateId is the user one level below.
-- The caller adds the user's own row (level 0). The chain stops after 100 levels.
CREATE PROCEDURE SuperiorsForUser
    @userId int
AS
BEGIN
    WITH Chain (UserId, SubordinateId, RelativeLevel) AS (
        SELECT u.PrimaryDelegateId, u.Id, 1
        FROM Users u
        WHERE u.Id = @userId AND u.PrimaryDelegateId IS NOT NULL
        UNION ALL
        SELECT u.PrimaryDelegateId, u.Id, c.RelativeLevel + 1
        FROM Chain c
            INNER JOIN Users u ON u.Id = c.UserId
        WHERE u.PrimaryDelegateId IS NOT NULL AND c.RelativeLevel < 100
    )
    INSERT INTO #Superiors (UserId, SubordinateId, RelativeLevel)
    SELECT UserId, SubordinateId, RelativeLevel FROM Chain
END
GO

-- Fills the caller's #Subordinates (UserId, DelegateId, RelativeLevel) with the users below
-- @userId through primary delegates: level 1 are the users whose primary delegate is @userId,
-- level 2 the users whose primary delegate is one of those, and so on. DelegateId is the user
-- one level above. The caller adds the user's own row (level 0). The walk stops after 100 levels.
CREATE PROCEDURE SubordinatesForUser
    @userId int
AS
BEGIN
    WITH Chain (UserId, DelegateId, RelativeLevel) AS (
        SELECT u.Id, u.PrimaryDelegateId, 1
        FROM Users u
        WHERE u.PrimaryDelegateId = @userId
        UNION ALL
        SELECT u.Id, u.PrimaryDelegateId, c.RelativeLevel + 1
        FROM Chain c
            INNER JOIN Users u ON u.PrimaryDelegateId = c.UserId
        WHERE c.RelativeLevel < 100
    )
    INSERT INTO #Subordinates (UserId, DelegateId, RelativeLevel)
    SELECT UserId, DelegateId, RelativeLevel FROM Chain
END
GO
