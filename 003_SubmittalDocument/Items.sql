-- The Items database of SubmittalDoc: one table, Items, one row a part. Here it is a SQLite
-- file (see stubs/OleDb); create it with: sqlite3 /path/to/Items.accdb < Items.sql
-- Text compares without case, as in Access.
CREATE TABLE Items (
    key INTEGER PRIMARY KEY AUTOINCREMENT,
    Manufacturer TEXT COLLATE NOCASE,
    DisplayPtNum TEXT COLLATE NOCASE,
    ItemPartNo TEXT COLLATE NOCASE,
    Description TEXT COLLATE NOCASE,
    SourcePath TEXT COLLATE NOCASE,
    DocumentName TEXT COLLATE NOCASE,
    DocType TEXT COLLATE NOCASE,
    DocStartPageNumber TEXT COLLATE NOCASE,
    PageCount TEXT COLLATE NOCASE,
    PercentReduction TEXT COLLATE NOCASE,
    SpecialInstructions TEXT COLLATE NOCASE,
    HTTP TEXT COLLATE NOCASE,
    Document1Desription TEXT COLLATE NOCASE,
    OMManuals TEXT COLLATE NOCASE,
    OMManualPath TEXT COLLATE NOCASE,
    Document2Desription TEXT COLLATE NOCASE
);
