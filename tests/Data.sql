INSERT INTO sylang (lnflag, lndesc) VALUES (1, N'English')
INSERT INTO sylang (lnflag, lndesc) VALUES (2, N'中文')
INSERT INTO sylres (lriden, lrlang, lrmsge) VALUES (1, 1, N'Hello')
INSERT INTO sylres (lriden, lrlang, lrmsge) VALUES (1, 2, N'你好')
INSERT INTO sylres (lriden, lrlang, lrmsge) VALUES (2, 1, N'Bye')
GO
CREATE TABLE goods (id int NOT NULL, name nvarchar(50) NULL, price float NULL, sold datetime NULL, stock bigint NULL)
INSERT INTO goods VALUES (1, N'pen', 1.5, '2024-03-01 10:30:00', 5000000000)
INSERT INTO goods VALUES (2, NULL, NULL, NULL, NULL)
GO
CREATE PROCEDURE goods_byid @id int, @extra nvarchar(20) = N'none'
AS
SELECT id, name, @extra AS extra FROM goods WHERE id = @id
GO
