CREATE DATABASE [$DatabaseName]
GO
USE [$DatabaseName]
GO
CREATE TABLE [dbo].[Transactions] (
    [IdTransaction] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Date] datetime NOT NULL,
    [Weight] decimal(18,3) NOT NULL,
    [Units] int NOT NULL,
    [Price] decimal(18,3) NOT NULL,
    [Import] decimal(18,3) NOT NULL,
    [Tare] decimal(18,3) NOT NULL,
    [IsReturn] bit NOT NULL,
    [IsVoid] bit NOT NULL,
    [IdSeller] int NOT NULL,
    [IdItem] int NOT NULL,
    [CRC] int NOT NULL
)
GO
