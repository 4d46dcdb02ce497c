-- Base schema of the PelviRio database: the tables and columns that the three programs read or write
-- and that DBUpgrade (001_ValbeVio/src/DBUpgrade.cs) does not create or add. Run once into an empty
-- database named PelviRio (sqlcmd -d PelviRio -i PelviRio.sql); DBUpgrade adds the rest at each start.

CREATE TABLE [dbo].[Entries](
	[entryId] [smallint] NOT NULL,
	[entryName] [nvarchar](50) NULL,
	[language] [nvarchar](25) NULL,
	[welcomeTime] [smallint] NULL,
	[usingModem] [bit] NULL,
	[phoneDevice] [nvarchar](100) NULL,
	[talkListen] [int] NULL,
	[displayTabs] [smallint] NULL,
	[maxCallLen] [int] NULL,
	[twoLines] [bit] NULL,
	[usingSerialCommPort] [bit] NULL,
	[serialCommPort] [tinyint] NULL,
	[tenantAccess] [bit] NULL,
	[taRelay] [int] NULL,
	[taRelayBoard] [int] NULL,
	[taRelayLength] [real] NULL,
	[callBoxTime] [smallint] NULL,
	[camera] [bit] NULL,
	[cameraName] [nvarchar](100) NULL,
	[cameraFormat] [nvarchar](50) NULL,
	[dName] [bit] NULL,
	[dSuite] [bit] NULL,
	[dBuilding] [bit] NULL,
	[dFloor] [bit] NULL,
	[dButton1] [bit] NULL,
	[dButton2] [bit] NULL,
	[dButton3] [bit] NULL,
	[dtmfCommPort] [int] NULL,
	[hideHolidayText] [smallint] NULL,
	[hideSlideText] [smallint] NULL,
	[holidayThemed] [smallint] NULL,
	[keyboardType] [nvarchar](20) NULL,
	[mesLine1] [nvarchar](100) NULL,
	[mesLine2] [nvarchar](100) NULL,
	[mesLine3] [nvarchar](100) NULL,
	[minimize] [bit] NULL,
	[slideShow] [smallint] NULL,
	[slideChange] [smallint] NULL,
	[switchConsole] [smallint] NULL,
	[voice] [bit] NULL,
 CONSTRAINT [PK_Entries] PRIMARY KEY CLUSTERED ([entryId] ASC)
) ON [PRIMARY]
GO

CREATE TABLE [dbo].[Names](
	[ID] [int] IDENTITY(1,1) NOT NULL,
	[firstName] [nvarchar](50) NULL,
	[lastName] [nvarchar](50) NULL,
	[company] [nvarchar](100) NULL,
	[suite] [nvarchar](10) NULL,
	[building] [smallint] NULL,
	[floor] [nvarchar](10) NULL,
	[resType] [nvarchar](1) NULL,
	[priority] [bit] NULL,
	[hide] [bit] NULL,
	[inZone] [nvarchar](500) NULL,
	[sortField] [nvarchar](100) NULL,
	[button1Type] [nvarchar](1) NULL,
	[button2Type] [nvarchar](1) NULL,
	[button3Type] [nvarchar](1) NULL,
	[button1Loc] [nvarchar](50) NULL,
	[button2Loc] [nvarchar](50) NULL,
	[button3Loc] [nvarchar](50) NULL,
	[button1Comm] [nvarchar](50) NULL,
	[button2Comm] [nvarchar](50) NULL,
	[button3Comm] [nvarchar](50) NULL,
	[hideBut1] [bit] NULL,
	[hideBut2] [bit] NULL,
	[hideBut3] [bit] NULL,
	[phone1] [nvarchar](10) NULL,
	[phone2] [nvarchar](10) NULL,
	[phone3] [nvarchar](10) NULL,
	[relay1] [nvarchar](3) NULL,
	[relay2] [nvarchar](3) NULL,
	[relay3] [nvarchar](3) NULL,
	[relay1Board] [nvarchar](3) NULL,
	[relay2Board] [nvarchar](3) NULL,
	[relay3Board] [nvarchar](3) NULL,
	[relay1Length] [real] NULL,
	[relay2Length] [real] NULL,
	[relay3Length] [real] NULL,
	[password1] [nvarchar](15) NULL,
	[password2] [nvarchar](15) NULL,
	[password3] [nvarchar](15) NULL,
	[password4] [nvarchar](15) NULL,
 CONSTRAINT [PK_Names] PRIMARY KEY CLUSTERED ([ID] ASC)
) ON [PRIMARY]
GO

CREATE TABLE [dbo].[Settings](
	[name] [nvarchar](100) NULL,
	[installationID] [nvarchar](50) NULL,
	[inovonicsPort] [tinyint] NULL,
	[sharePhone] [bit] NULL
) ON [PRIMARY]
GO

INSERT INTO [dbo].[Settings] ([name]) VALUES (N'PelviRio')
GO

-- UpdateQueue is created by DBUpgrade's V3.0 step, but the V2.5 step already queues the seeded
-- Packages_Types into it (GlobalClass.UpdateQueue); the same table here lets the first start run clean.
CREATE TABLE [dbo].[UpdateQueue](
	[id] [bigint] IDENTITY(1,1) NOT NULL,
	[resId] [bigint] NOT NULL,
	[tableName] [nvarchar](50) NOT NULL,
	[recordId] [bigint] NOT NULL,
 CONSTRAINT [PK_UpdateQueue] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO

CREATE TABLE [dbo].[Logs](
	[id] [bigint] IDENTITY(1,1) NOT NULL,
	[entryId] [smallint] NULL,
	[residentId] [bigint] NULL,
	[aDateTime] [datetime] NULL,
	[action] [nvarchar](50) NULL,
	[data] [nvarchar](4000) NULL,
	[computerName] [nvarchar](50) NULL,
	[photo] [varbinary](max) NULL,
 CONSTRAINT [PK_Logs] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO

CREATE TABLE [dbo].[QwikID](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[entryId] [smallint] NULL,
	[callName] [nvarchar](50) NULL,
	[callNumber] [nvarchar](20) NULL,
	[callTime] [datetime] NULL,
	[callReturned] [datetime] NULL,
	[removed] [bit] NULL,
 CONSTRAINT [PK_QwikID] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO

CREATE TABLE [dbo].[CallQueue](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[entryId] [smallint] NULL,
	[line] [smallint] NULL,
 CONSTRAINT [PK_CallQueue] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO

CREATE TABLE [dbo].[DTMF](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[entryId] [smallint] NULL,
	[code] [nvarchar](10) NULL,
	[relayBoard] [nvarchar](3) NULL,
	[relay] [nvarchar](3) NULL,
	[relayLength] [real] NULL,
 CONSTRAINT [PK_DTMF] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO

CREATE TABLE [dbo].[Holidays](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[image] [nvarchar](100) NULL,
	[sMonth] [smallint] NULL,
	[sDay] [smallint] NULL,
	[eMonth] [smallint] NULL,
	[eDay] [smallint] NULL,
 CONSTRAINT [PK_Holidays] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO

CREATE TABLE [dbo].[Switches](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[entryId] [smallint] NULL,
	[descr] [nvarchar](50) NULL,
	[relay] [nvarchar](3) NULL,
	[relayBoard] [nvarchar](3) NULL,
	[relayLength] [real] NULL,
 CONSTRAINT [PK_Switches] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
