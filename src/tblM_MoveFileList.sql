CREATE TABLE Dalvotia_Common..tblM_MoveFileList (
    SourceFolderPath NVARCHAR(400) NOT NULL,
    SourceFolderPattern NVARCHAR(50) NULL,
    DestFolderPath NVARCHAR(400) NOT NULL,
    Filename NVARCHAR(200) NOT NULL,
    Pattern NVARCHAR(50) NULL
)
