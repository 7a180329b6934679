-- Author database Autor.mdb (template copied to a .aut file by MainViewModel's author export), Jet 4.0, user-DB password.
CREATE TABLE MessageLists (Id COUNTER PRIMARY KEY, Title TEXT(255), Ordinal LONG, Active YESNO, Sunday YESNO, Monday YESNO, Tuesday YESNO, Wednesday YESNO, Thursday YESNO, Friday YESNO, Saturday YESNO, [Key] TEXT(32), OwnerId LONG, AuthorId TEXT(32));
CREATE TABLE Messages (Id COUNTER PRIMARY KEY, MessageListId LONG, [Type] LONG, Data LONGBINARY, [Key] TEXT(32));
