-- The site's database. The data layer creates BraleRix.sqlite from this file when it is missing.

-- Mono's SqliteMembershipProvider and SqliteRoleProvider
CREATE TABLE Users (pId TEXT PRIMARY KEY, Username TEXT NOT NULL, ApplicationName TEXT NOT NULL, Email TEXT,
    Comment TEXT, Password TEXT NOT NULL, PasswordQuestion TEXT, PasswordAnswer TEXT, IsApproved BIT,
    LastActivityDate DATETIME, LastLoginDate DATETIME, LastPasswordChangedDate DATETIME, CreationDate DATETIME,
    IsOnLine BIT, IsLockedOut BIT, LastLockedOutDate DATETIME, FailedPasswordAttemptCount INTEGER,
    FailedPasswordAttemptWindowStart DATETIME, FailedPasswordAnswerAttemptCount INTEGER,
    FailedPasswordAnswerAttemptWindowStart DATETIME);
-- accounts are created without a password answer; the provider's ResetPassword reads it as a string
CREATE TRIGGER UsersPasswordAnswer AFTER INSERT ON Users WHEN NEW.PasswordAnswer IS NULL
BEGIN UPDATE Users SET PasswordAnswer = '' WHERE pId = NEW.pId; END;
CREATE TABLE Roles (Rolename TEXT NOT NULL, ApplicationName TEXT NOT NULL, PRIMARY KEY (Rolename, ApplicationName));
CREATE TABLE UsersInRoles (Username TEXT NOT NULL, Rolename TEXT NOT NULL, ApplicationName TEXT NOT NULL,
    PRIMARY KEY (Username, Rolename, ApplicationName));

CREATE TABLE Clients (Id TEXT PRIMARY KEY, Name TEXT, Deleted INTEGER NOT NULL DEFAULT 0);
CREATE TABLE Categories (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT);
CREATE TABLE Scouts (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, DeviceId TEXT, Active INTEGER NOT NULL DEFAULT 1);
CREATE TABLE ScoutBundles (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, ScoutIds TEXT);

CREATE TABLE Records (Id INTEGER PRIMARY KEY AUTOINCREMENT, SeedLotId TEXT NOT NULL, SeedLot TEXT NOT NULL,
    ParentSeedLotId TEXT, ClientId TEXT, CategoryId INTEGER, ParentLineCodeMale TEXT, ParentLineCodeFemale TEXT,
    ParentLotNumMale TEXT, ParentLotNumFemale TEXT, Actions TEXT, Comments TEXT, Archived INTEGER NOT NULL DEFAULT 0,
    HistoryDate TEXT);
CREATE TABLE RecordScouts (RecordId INTEGER NOT NULL, ScoutId INTEGER NOT NULL, PRIMARY KEY (RecordId, ScoutId));

-- sections of a record
CREATE TABLE Weeds (Id INTEGER PRIMARY KEY AUTOINCREMENT, RecordId INTEGER NOT NULL, HistoryDate TEXT, WeedName TEXT, Density TEXT, Comments TEXT);
CREATE TABLE PreWeeds (Id INTEGER PRIMARY KEY AUTOINCREMENT, RecordId INTEGER NOT NULL, HistoryDate TEXT, WeedName TEXT, Density TEXT, Comments TEXT);
CREATE TABLE Insects (Id INTEGER PRIMARY KEY AUTOINCREMENT, RecordId INTEGER NOT NULL, HistoryDate TEXT, InsectName TEXT, Severity TEXT, Comments TEXT);
CREATE TABLE Diseases (Id INTEGER PRIMARY KEY AUTOINCREMENT, RecordId INTEGER NOT NULL, HistoryDate TEXT, DiseaseName TEXT, Severity TEXT, Comments TEXT);
CREATE TABLE Isolations (Id INTEGER PRIMARY KEY AUTOINCREMENT, RecordId INTEGER NOT NULL, HistoryDate TEXT, AdjacentCrop TEXT, Distance TEXT, Comments TEXT);
CREATE TABLE Rotations (Id INTEGER PRIMARY KEY AUTOINCREMENT, RecordId INTEGER NOT NULL, HistoryDate TEXT, Crop TEXT, Comments TEXT);
CREATE TABLE Fertilizers (Id INTEGER PRIMARY KEY AUTOINCREMENT, RecordId INTEGER NOT NULL, HistoryDate TEXT, Product TEXT, Rate TEXT, Comments TEXT);
CREATE TABLE Pesticides (Id INTEGER PRIMARY KEY AUTOINCREMENT, RecordId INTEGER NOT NULL, HistoryDate TEXT, Comments TEXT);
CREATE TABLE PesticideProducts (Id INTEGER PRIMARY KEY AUTOINCREMENT, PesticideId INTEGER NOT NULL, Name TEXT, Rate TEXT);
CREATE TABLE TrackLogs (Id INTEGER PRIMARY KEY AUTOINCREMENT, RecordId INTEGER NOT NULL, HistoryDate TEXT, ScoutName TEXT, Points TEXT, Comments TEXT);

-- sections of a seed lot
CREATE TABLE HerbicideDrifts (Id TEXT PRIMARY KEY, SeedLotId TEXT NOT NULL, HistoryDate TEXT, Herbicide TEXT, Severity TEXT, Comments TEXT);
CREATE TABLE RogueingOT (Id TEXT PRIMARY KEY, SeedLotId TEXT NOT NULL, HistoryDate TEXT, PlantCount INTEGER, Comments TEXT);
CREATE TABLE RogueingVolunteerCanola (Id TEXT PRIMARY KEY, SeedLotId TEXT NOT NULL, HistoryDate TEXT, PlantCount INTEGER, Comments TEXT);
CREATE TABLE RogueingWeeds (Id TEXT PRIMARY KEY, SeedLotId TEXT NOT NULL, HistoryDate TEXT, WeedName TEXT, PlantCount INTEGER, Comments TEXT);
CREATE TABLE Tents (Id TEXT PRIMARY KEY, SeedLotId TEXT NOT NULL, HistoryDate TEXT, Coordinates TEXT, Comments TEXT);
CREATE TABLE Photos (Id TEXT PRIMARY KEY, SeedLotId TEXT NOT NULL, HistoryDate TEXT, RecordId INTEGER, FilePath TEXT,
    Caption TEXT, ClientVisible INTEGER NOT NULL DEFAULT 1, Deleted INTEGER NOT NULL DEFAULT 0, MaleLineCode TEXT,
    FemaleLineCode TEXT, MaleLotNumber TEXT, FemaleLotNumber TEXT);

-- seed rows: the roles, superadmin (who signs in with the SuperAdminPwd setting) as Admin, a few categories
INSERT INTO Roles VALUES ('Admin', '/'), ('User', '/'), ('Client', '/');
INSERT INTO UsersInRoles VALUES ('superadmin', 'Admin', '/');
INSERT INTO Categories (Name) VALUES ('Hybrid Canola'), ('Open Pollinated Canola'), ('Wheat'), ('Pulses');
