-- Base schema of the PelviRio database: the tables and columns that the three programs read or write
-- and that DBUpgrade (ValbeVio/src/DBUpgrade.cs) does not create or add. Run once into an empty
-- database named PelviRio (sqlcmd -d PelviRio -i PelviRio.sql); DBUpgrade adds the rest at each start.
-- Entries columns that the station reads without a null check default to the station's own defaults
-- (Settings.ResetSettings), so that a new zone row (Insert Into Entries (entryId, entryName) Values (1, N'Lobby'))
-- loads; those of them that DBUpgrade would add are declared here (usingSTR with the rest of its DBUpgrade group).

CREATE TABLE [dbo].[Entries](
	[entryId] [smallint] NOT NULL,
	[entryName] [nvarchar](50) NULL,
	[language] [nvarchar](25) NULL,
	[welcomeTime] [smallint] NULL DEFAULT 15,
	[usingModem] [bit] NULL DEFAULT 0,
	[phoneDevice] [nvarchar](100) NULL,
	[talkListen] [int] NULL,
	[displayTabs] [smallint] NULL,
	[maxCallLen] [int] NULL,
	[twoLines] [bit] NULL,
	[usingSerialCommPort] [bit] NULL DEFAULT 0,
	[serialCommPort] [tinyint] NULL,
	[tenantAccess] [bit] NULL,
	[taRelay] [int] NULL,
	[taRelayBoard] [int] NULL,
	[taRelayLength] [real] NULL,
	[callBoxTime] [smallint] NULL DEFAULT 15,
	[camera] [bit] NULL DEFAULT 0,
	[cameraName] [nvarchar](100) NULL,
	[cameraFormat] [nvarchar](50) NULL,
	[dName] [bit] NULL DEFAULT 1,
	[dSuite] [bit] NULL DEFAULT 1,
	[dBuilding] [bit] NULL DEFAULT 0,
	[dFloor] [bit] NULL DEFAULT 0,
	[dButton1] [bit] NULL DEFAULT 1,
	[dButton2] [bit] NULL DEFAULT 1,
	[dButton3] [bit] NULL DEFAULT 1,
	[dtmfCommPort] [int] NULL,
	[hideHolidayText] [smallint] NULL DEFAULT 0,
	[hideSlideText] [smallint] NULL DEFAULT 0,
	[holidayThemed] [smallint] NULL DEFAULT 0,
	[keyboardType] [nvarchar](20) NULL DEFAULT N'Q',
	[mesLine1] [nvarchar](100) NULL,
	[mesLine2] [nvarchar](100) NULL,
	[mesLine3] [nvarchar](100) NULL,
	[minimize] [bit] NULL DEFAULT 0,
	[slideShow] [smallint] NULL DEFAULT 1,
	[slideChange] [smallint] NULL DEFAULT 15,
	[switchConsole] [smallint] NULL,
	[voice] [bit] NULL DEFAULT 0,
	[displayStaff] [bit] NULL DEFAULT 0,
	[hideKeyboard] [bit] NULL DEFAULT 0,
	[sortBySuite] [bit] NULL DEFAULT 0,
	[displayNotes] [bit] NULL DEFAULT 0,
	[displayPhoto] [bit] NULL DEFAULT 0,
	[firstNameSearch] [bit] NULL DEFAULT 0,
	[canEditMailRoom] [bit] NULL DEFAULT 0,
	[displayPackageIcon] [bit] NULL DEFAULT 0,
	[messaging] [bit] NULL DEFAULT 0,
	[usingSTR] [bit] NULL DEFAULT 0,
	[strTranslator] [bit] NULL,
	[strCommPort] [tinyint] NULL,
	[strAddr1] [nvarchar](2) NULL,
	[strAddr2] [nvarchar](2) NULL,
	[usingSTRHandset] [bit] NULL,
	[strDoorRelease] [bit] NULL,
	[strDoorReleaseB] [nvarchar](3) NULL,
	[strDoorReleaseR] [nvarchar](3) NULL,
	[strDoorReleaseL] [real] NULL,
	[strQwikID] [bit] NULL,
	[strQwikIDButton] [tinyint] NULL,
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
	[input1dis] [bit] NULL,
	[input2dis] [bit] NULL,
	[input3dis] [bit] NULL,
	[input4dis] [bit] NULL,
	[input5dis] [bit] NULL,
	[input6dis] [bit] NULL,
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
