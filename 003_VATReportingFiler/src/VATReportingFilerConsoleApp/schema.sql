-- The tables of VATReportingFiler (RealTimeEntities and RealTimeTransmissionState), for SQLite:
--   sqlite3 filer.db < schema.sql
CREATE TABLE Companies (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Code nvarchar(255),
    ReporterType int NOT NULL DEFAULT 0
);

CREATE TABLE Certificates (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Name nvarchar(255) NOT NULL,
    PasswordSecret nvarchar(255),
    Content blob NOT NULL
);

CREATE TABLE [VAT Numbers] (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    [Company ID] int NOT NULL REFERENCES Companies (ID),
    Country nvarchar(2),
    [VAT Number] nvarchar(50),
    ImmediateFilingEnabled int NOT NULL DEFAULT 0,
    ESSIICertificate nvarchar(255),
    StartDate datetime,
    SiiCertificate_ID int REFERENCES Certificates (ID)
);

CREATE TABLE RealTimeESXML (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    DocumentXML nvarchar NOT NULL,
    Status nvarchar(200) NOT NULL,
    XmlCreated datetime NOT NULL,
    XmlSent datetime,
    XMLResponse nvarchar,
    Error nvarchar
);

-- XmlID is -9999999 for events that still wait to be aggregated
CREATE TABLE RealTimeES (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Event nvarchar(200) NOT NULL,
    EventCreated datetime NOT NULL,
    UUID uniqueidentifier NOT NULL,
    DocumentID int NOT NULL,
    Proc_Status nvarchar(200) NOT NULL,
    Proc_StatusUpdated datetime NOT NULL,
    XmlID int,
    ErrorCode nvarchar(200),
    ErrorDescription nvarchar,
    ReportingDate datetime NOT NULL,
    Reporter_Nif nvarchar(200),
    Partner_OtherID_Country nvarchar(200),
    Partner_OtherID_Type nvarchar(200),
    Partner_OtherID_ID nvarchar(200),
    DocumentNumber nvarchar(255) NOT NULL,
    InvoiceDate datetime NOT NULL,
    ReporterID int NOT NULL,
    Partner_Nif nvarchar(200) NOT NULL,
    Partner_Name nvarchar(200),
    InvoiceKey nvarchar(565),
    EventXml nvarchar
);

CREATE TABLE RealTimeTransmissionLog (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    DateTimeStamp datetime NOT NULL,
    LogMessage nvarchar NOT NULL
);

CREATE TABLE ReportingSettings (
    ReportingSettingsName nvarchar(255) NOT NULL PRIMARY KEY,
    ReportingSettingsValue nvarchar,
    ReportingSettingsType int NOT NULL DEFAULT 0,
    Owner nvarchar(50)
);

-- one row: whether a filing run is in progress
CREATE TABLE RealTimeTransmissionState (
    ImmediateFilingProcessRunning int NOT NULL
);
INSERT INTO RealTimeTransmissionState (ImmediateFilingProcessRunning) VALUES (0);
