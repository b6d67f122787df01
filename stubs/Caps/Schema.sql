-- STAND-IN: the admissions (CAPS) database belongs to another system and cannot be had here. These are only the
-- tables and columns that Services/SearchCAPS.aspx and Services/getCAPSApplicant.aspx read, loaded into database
-- CAPS of the SQL Server replacement (stubs/SqlServer) by run.sh. No data: tests make their own applicants.

CREATE TABLE Applicants (
    ApplicantID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FirstName nvarchar(100) NULL,
    FirstName_other nvarchar(100) NULL,
    MiddleName nvarchar(100) NULL,
    LastName nvarchar(100) NULL,
    LastName_other nvarchar(100) NULL,
    DOB datetime NULL,
    ELNORA nvarchar(50) NULL,
    EmailAddress nvarchar(255) NULL
)
GO

CREATE TABLE Requests (
    RequestID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ApplicantID int NOT NULL REFERENCES Applicants (ApplicantID),
    RequestDate datetime NULL,
    RequestedGALROVIATitle nvarchar(255) NULL,
    RequestGALROVIATitleType nvarchar(255) NULL,
    CurrentGALROVIATitle nvarchar(255) NULL,
    CurrentGALROVIATitleType nvarchar(255) NULL
)
GO

CREATE TABLE HmsProcessing (
    RequestID int NOT NULL PRIMARY KEY REFERENCES Requests (RequestID),
    HmsStatus nvarchar(50) NULL,
    ApprovedTORRELIOTitle nvarchar(255) NULL
)
GO

CREATE TABLE FinalProcessing (
    RequestID int NOT NULL PRIMARY KEY REFERENCES Requests (RequestID),
    FpStatus nvarchar(50) NULL
)
GO
