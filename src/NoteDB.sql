CREATE TABLE dbo.NoteInfo (
    NoteID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Author nvarchar(100),
    Age int,
    Phone nvarchar(50),
    Address nvarchar(200),
    LastEditDate datetime,
    CreationDate datetime
)
GO
CREATE TABLE dbo.NoteInfo_Tombstone (
    NoteID int NOT NULL,
    DeletionDate datetime
)
GO
CREATE TRIGGER NoteInfo_DeleteTrigger ON dbo.NoteInfo FOR DELETE AS
INSERT INTO dbo.NoteInfo_Tombstone (NoteID, DeletionDate) SELECT NoteID, GETUTCDATE() FROM deleted
GO
