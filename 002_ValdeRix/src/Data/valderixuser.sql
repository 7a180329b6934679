-- User database valderixuser.mdb (template of the user's valderix.mdb), Jet 4.0, password of App.ConnectionString.
CREATE TABLE MessageLists (Id COUNTER PRIMARY KEY, Title TEXT(255), Ordinal LONG, Active YESNO, Sunday YESNO, Monday YESNO, Tuesday YESNO, Wednesday YESNO, Thursday YESNO, Friday YESNO, Saturday YESNO, [Key] TEXT(32), OwnerId LONG, AuthorId TEXT(32));
CREATE TABLE Messages (Id COUNTER PRIMARY KEY, MessageListId LONG, [Type] LONG, Data LONGBINARY, [Key] TEXT(32));
CREATE TABLE Settings (OwnerId LONG, Data LONGBINARY);
CREATE TABLE Psw (Data LONGBINARY);
CREATE TABLE RapidReading (Data LONGBINARY);
CREATE TABLE EC (Idii LONG, Idvv LONG);
CREATE TABLE ET (Idiiwks LONG, Idee LONG, EDate DATETIME);
CREATE TABLE Users (Id COUNTER PRIMARY KEY, UserId TEXT(50), [Password] TEXT(50));
