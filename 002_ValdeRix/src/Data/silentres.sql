-- Stock database silentres.mdb (App.ResConnection), Jet 4.0, password of App.ResConnectionString. Per-pair tables vv{L}_{R} and works{L}_{R} are created by the import.
CREATE TABLE RegData (Id TEXT(32), Data LONGBINARY);
CREATE TABLE KKK (Id COUNTER PRIMARY KEY, dd TEXT(255), ddi TEXT(255), [Key] TEXT(32), IsTranslation YESNO);
CREATE TABLE ii (Id COUNTER PRIMARY KEY, TT TEXT(255), IdL LONG, IdR LONG, [Key] TEXT(32));
CREATE TABLE iiwks (Id COUNTER PRIMARY KEY, TT TEXT(255), IdL LONG, IdR LONG, [Key] TEXT(32));
CREATE TABLE ResourceCategory (Id COUNTER PRIMARY KEY, Category TEXT(255), [Key] TEXT(32));
CREATE TABLE Resources (Id COUNTER PRIMARY KEY, [Type] LONG, Title MEMO, CategoryId LONG, Data LONGBINARY, [Key] TEXT(32));
