-- The tables and procedures that LangResource and SystemFunction.SaveCacheTable use.
-- Runs on SQL Server, and on the stand-in in stubs/SqlServer.

-- languages: lnflag is the language id (1, 2, ...) that LangResource takes
CREATE TABLE sylang (
    lnflag int NOT NULL PRIMARY KEY,
    lndesc nvarchar(50) NOT NULL
)
GO

-- texts: one row for each text id (lriden) and language (lrlang)
CREATE TABLE sylres (
    lriden int NOT NULL,
    lrlang int NOT NULL,
    lrmsge nvarchar(2000) NULL,
    PRIMARY KEY (lriden, lrlang)
)
GO

-- cache table that SaveCacheTable fills: cdiden, then one column for each column of the table
CREATE TABLE sycchd (
    cdiden int NOT NULL,
    cdfil0 nvarchar(200) NULL,
    cdfil1 nvarchar(200) NULL,
    cdfil2 nvarchar(200) NULL,
    cdfil3 nvarchar(200) NULL
)
GO

-- the last cache id given out
CREATE TABLE syccid (
    cilast int NOT NULL
)
GO
INSERT INTO syccid (cilast) VALUES (0)
GO

CREATE PROCEDURE aspx_LangType
AS
SELECT lnflag, lndesc FROM sylang ORDER BY lnflag
GO

CREATE PROCEDURE aspx_LangCount
AS
SELECT COUNT(*) FROM sylang
GO

CREATE PROCEDURE aspx_LangResource @id int = NULL
AS
SELECT lriden, lrlang, lrmsge FROM sylres WHERE @id IS NULL OR lriden = @id ORDER BY lriden, lrlang
GO

CREATE PROCEDURE ASP_getcacheId
AS
UPDATE syccid SET cilast = cilast + 1;
SELECT cilast FROM syccid
GO
