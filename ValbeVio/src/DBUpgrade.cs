/*
 * Brings a SQL Server database up to the schema the program expects, in release steps that each
 * read a registry flag keyed by the step name, GlobalClass.sqlServer and GlobalClass.databaseID. A
 * step whose flag does not match sends its DDL through GlobalClass.SQLExecute behind TableExists
 * or FieldExists checks, then calls import helpers that copy data out of older columns, and writes
 * its flag only as its last statement. Later steps alter tables that earlier steps create, such as
 * TenantAccess, Packages, STRInputs and STRDevices, and the V4.0 imports read Entries columns
 * added by the V2.5 and V3.0 steps, so the steps depend on running in release order. The Languages
 * step and the V2.5 step store "True", while the V3.0, V4.0 and V5.0 steps store a string built
 * from the running assembly's version.
 */
using System;
using System.Reflection;

namespace ValbeVio
{
    /// <summary>
    /// Runs schema upgrades one release at a time. Each public step is skipped when its registry
    /// flag matches, and each table or column is added only when it is missing.
    /// </summary>
    class DBUpgrade
    {
        //***********************************************************************

        public static void CheckForLanguagesTable()
        {
            // The flag name includes the server and database id, so each database on each server
            // is upgraded and recorded on its own.
            string regLoc = "CheckForLanguagesTable-"
                + GlobalClass.sqlServer + "-" + GlobalClass.databaseID.ToString();

            // Any failure reading the registry is swallowed, so the step runs. Every change below
            // is guarded by an existence check, so running it again leaves an upgraded database as
            // it is.
            try
            {
                // Starts empty so that a missing key, which comes back as null, still fails the
                // comparison below and lets the step run.
                string regValue = "";
                // The registry value comes back as a plain object. Only its ToString text is
                // compared, so a flag of any stored type that prints as "True" counts as done.
                object regKey = WinRegistry.GetRegistryKey(regLoc);
                if (regKey != null)
                    regValue = regKey.ToString();
                // The C# string comparison is exact and case-sensitive, so a stored "true" or any
                // version string written by another step does not count as done here.
                if (regValue == "True")
                    return;
            }
            catch { }

            //***********************************************************************
            if (!TableExists("Languages"))
            {
                // Both columns are nullable and the table has no primary key or index, so nothing
                // here keeps rows unique on entryId or language.
                string sqlStatement = @"Create Table [dbo].[Languages] (
                    [entryId] [smallint] NULL,
                    [language] [nvarchar](25) NULL
                    ) ON [PRIMARY];
                    ";
                // The whole CREATE TABLE text goes to the server in a single SQLExecute call. If
                // it throws, control leaves before the flag is written, so the next call tries the
                // step again.
                GlobalClass.SQLExecute(sqlStatement);
            }
            //***********************************************************************            
            WinRegistry.SetRegistryKey(regLoc, "True");
        }

        //***********************************************************************
        // NEW MODIFICATIONS FOR V2.5
        //***********************************************************************

        public static void CheckForV250FieldAdditions()
        {
            // This flag stores "True", so the V2.5 step runs once per server and database whatever
            // the build.
            string regLoc = "CheckForV250FieldAdditions-"
                + GlobalClass.sqlServer + "-" + GlobalClass.databaseID.ToString();

            // Only the registry read sits inside this try. An exception from any SQLExecute call
            // further down is not caught in this method, so it skips the flag write and the step
            // runs again on the next call.
            try
            {
                // Same read pattern as the Languages step: an empty start value, a null check on
                // the key, then an exact text comparison.
                string regValue = "";
                object regKey = WinRegistry.GetRegistryKey(regLoc);
                if (regKey != null)
                    regValue = regKey.ToString();
                // Each step uses its own key prefix, so this "True" cannot be confused with the
                // flag of the Languages step or with the version strings the later steps store.
                if (regValue == "True")
                    return;
            }
            catch { }

            //***********************************************************************

            //Check and/or Add Field If Needed

            //New Fields For Entries Table
            if (!FieldExists("usingModem2","Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [usingModem2] [bit] NULL");
            // Each column has its own check, so a database that already has some of these Entries
            // columns gets only the missing ones. ALTER TABLE ... Add always appends a column at
            // the end of the table, so column order in the database follows the order in which
            // upgrades ran.
            if (!FieldExists("phoneDevice2", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [phoneDevice2] [nvarchar](100) NULL");
            if (!FieldExists("sortBySuite", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [sortBySuite] [bit] NULL");
            if (!FieldExists("displayNotes", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [displayNotes] [bit] NULL");
            if (!FieldExists("displayPhoto", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [displayPhoto] [bit] NULL");
            if (!FieldExists("canEditMailRoom", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [canEditMailRoom] [bit] NULL");
            if (!FieldExists("displayPackageIcon", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [displayPackageIcon] [bit] NULL");
            if (!FieldExists("usingCommonWires", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [usingCommonWires] [bit] NULL");
            // entryPhoneNum holds at most 10 characters.
            if (!FieldExists("entryPhoneNum", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [entryPhoneNum] [nvarchar](10) NULL");
            if (!FieldExists("callForwardingEntryId", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [callForwardingEntryId] [smallint] NULL");
            if (!FieldExists("callForwardingAllowed", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [callForwardingAllowed] [bit] NULL");
            if (!FieldExists("callReceivingAllowed", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [callReceivingAllowed] [bit] NULL");
            if (!FieldExists("callForwardingOn", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [callForwardingOn] [bit] NULL");
            // The email columns added to Entries here are the source that ImportV310EmailSettings
            // later reads and copies into Settings during the V4.0 step.
            if (!FieldExists("emailAddress", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [emailAddress] [nvarchar](100) NULL");
            if (!FieldExists("emailServer", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [emailServer] [nvarchar](100) NULL");
            if (!FieldExists("sendCarbonCopy", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [sendCarbonCopy] [bit] NULL");
            if (!FieldExists("emailUsername", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [emailUsername] [nvarchar](50) NULL");
            // emailPassword is a plain nvarchar(50) column like the other email settings. It is
            // copied as text into Settings.emailPassword by the V4.0 import.
            if (!FieldExists("emailPassword", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [emailPassword] [nvarchar](50) NULL");
            if (!FieldExists("emailSubject", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [emailSubject] [nvarchar](250) NULL");
            // nvarchar(4000) is the longest fixed nvarchar length SQL Server allows. Anything
            // longer needs nvarchar(max).
            if (!FieldExists("emailMsg", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [emailMsg] [nvarchar](4000) NULL");
            // Existing entries are set to True only when the column is first created. A later run
            // finds the column and leaves their values alone.
            if (!FieldExists("QwikID", "Entries"))
            {
                // The column is added before the update on the next line, which would fail if the
                // column did not exist yet.
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [QwikID] [bit] NULL");
                // SQL Server converts the string 'True' to bit 1. The update has no WHERE clause,
                // so every row in Entries gets QwikID = 1 at this point, including rows whose
                // other new columns are still NULL.
                GlobalClass.SQLExecute("Update Entries Set QwikID = 'True';");
            }


            //New Fields For Switches Table
            if (!FieldExists("emerCall","Switches"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Switches] Add [emerCall] [bit] NULL");


            //New Fields For Names Table
            if (!FieldExists("notes1", "Names"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [notes1] [nvarchar](4000) NULL");
            // notes1 and notes2 are both nvarchar(4000), each checked on its own.
            if (!FieldExists("notes2","Names"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [notes2] [nvarchar](4000) NULL");
            // photo uses the image type. The later photo columns, Logs.photo2 and
            // AdditionalPhotos.photo, use varbinary(max) instead.
            if (!FieldExists("photo", "Names"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [photo] [image] NULL");
            if (!FieldExists("email","Names"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [email] [nvarchar](200) NULL");
            // Adds common1Wire, common2Wire and common3Wire.
            for (int x = 1; x <= 3; x++)
            {
                // The column name is built twice from x, once for the check and once for the
                // ALTER. The two strings must stay identical, or the check never finds the column
                // it added; e.g. x = 2 gives "common2Wire" in both.
                if (!FieldExists("common" + x.ToString()+"Wire", "Names"))
                    GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [common" + x.ToString() + "Wire] [nvarchar](1) NULL");
            }


            //New Fields For QwikID Table
            if (!FieldExists("forwardedCallLogId", "QwikID"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[QwikID] Add [forwardedCallLogId] [bigint] NULL");


            //New Tables:
            if (!TableExists("TenantAccess"))
            {
                // The CREATE TABLE and the CREATE INDEX on resId travel in one batch string, so
                // the index exists as soon as the table does. The code time columns are datetime;
                // ImportV20Passwords writes '12:00 AM' and '11:59 PM' into them, which SQL Server
                // stores on its default date 1900-01-01.
                string sqlStatement = @"CREATE TABLE [dbo].[TenantAccess](
	                    [id] [bigint] IDENTITY(1,1) NOT NULL,
	                    [resId] [int] NULL,
	                    [code] [nvarchar](15) NULL,
	                    [descr] [nvarchar](50) NULL,
	                    [codeDates] [bit] NULL,
	                    [codeDays] [bit] NULL,
	                    [codeTimes] [bit] NULL,
	                    [codeStartDate] [datetime] NULL,
	                    [codeEndDate] [datetime] NULL,
	                    [codeStartTime] [datetime] NULL,
	                    [codeEndTime] [datetime] NULL,
	                    [codeMon] [bit] NULL,
	                    [codeTue] [bit] NULL,
	                    [codeWed] [bit] NULL,
	                    [codeThr] [bit] NULL,
	                    [codeFri] [bit] NULL,
	                    [codeSat] [bit] NULL,
	                    [codeSun] [bit] NULL,
                     CONSTRAINT [PK_TenantAccess] PRIMARY KEY CLUSTERED 
                    (
	                    [id] ASC
                    )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                    ) ON [PRIMARY]

                    CREATE NONCLUSTERED INDEX [IX_TenantAccess] ON [dbo].[TenantAccess] 
                    (
	                    [resId] ASC
                    )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                    ";
                // One call carries both statements, the table and its resId index.
                GlobalClass.SQLExecute(sqlStatement);
            }
            // The primary key here is declared NONCLUSTERED and the NameID index is nonclustered
            // too, so Packages has no clustered index and is stored as a heap, unlike most tables
            // in this file.
            if (!TableExists("Packages"))
            {
                string sqlStatement = @"CREATE TABLE [dbo].[Packages](
                      [ID] [bigint] IDENTITY(1,1) NOT NULL,
                      [NameID] [bigint] NOT NULL,
                      [PackageType] [int] NOT NULL,
                      [PackageDate] [datetime] NULL,
                      [PickUpDate] [datetime] NULL,
                     CONSTRAINT [PK_Packages] PRIMARY KEY NONCLUSTERED 
                    (
                      [ID] ASC
                    )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                    ) ON [PRIMARY]

                    CREATE NONCLUSTERED INDEX [IX_Packages] ON [dbo].[Packages] 
                    (
                          [NameID] ASC
                    )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                    ";
                // Packages must exist before the V5.0 step, which adds trackingCode to it.
                GlobalClass.SQLExecute(sqlStatement);
            }
            // The package types are seeded only when the table is created, so a rerun never
            // duplicates them.
            if (!TableExists("Packages_Types"))
            {
                // ID is IDENTITY(1,1) on a table created just now, so the nine inserts below
                // receive IDs 1 through 9 in the order they are written.
                string sqlStatement = @"CREATE TABLE [dbo].[Packages_Types](
                	    [ID] [bigint] IDENTITY(1,1) NOT NULL,
                        [PackageTypeLongName] [nvarchar](75) NOT NULL,
                        [PackageTypeImage] [nvarchar](50) NOT NULL,
                     CONSTRAINT [PK_Packages_Types] PRIMARY KEY CLUSTERED 
                    (
                    	[ID] ASC
                    )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                    ) ON [PRIMARY]
                    ";
                // The table is created first in the same guarded block, because the seed inserts
                // that follow need it to exist.
                GlobalClass.SQLExecute(sqlStatement);
                // This first insert gets ID 1. Each insert is its own SQLExecute call, so if one
                // throws the table keeps the rows inserted so far and, since the table now exists,
                // a later run will not seed it again.
                GlobalClass.SQLExecute("Insert Into Packages_Types (PackageTypeLongName,PackageTypeImage) Values ('United Parcel Service', 'UPS.png');");
                GlobalClass.SQLExecute("Insert Into Packages_Types (PackageTypeLongName,PackageTypeImage) Values ('Federal Express', 'FedEx.png');");
                GlobalClass.SQLExecute("Insert Into Packages_Types (PackageTypeLongName,PackageTypeImage) Values ('DHL', 'DHL.png');");
                GlobalClass.SQLExecute("Insert Into Packages_Types (PackageTypeLongName,PackageTypeImage) Values ('US Postal Service', 'USPS.png');");
                // This fifth row gets ID 5. PackageTypeImage holds only a file name; nothing here
                // checks that the image file exists.
                GlobalClass.SQLExecute("Insert Into Packages_Types (PackageTypeLongName,PackageTypeImage) Values ('Message', 'Message.png');");
                GlobalClass.SQLExecute("Insert Into Packages_Types (PackageTypeLongName,PackageTypeImage) Values ('Messenger', 'Messenger.png');");
                GlobalClass.SQLExecute("Insert Into Packages_Types (PackageTypeLongName,PackageTypeImage) Values ('Delivered Goods', 'Goods.png');");
                GlobalClass.SQLExecute("Insert Into Packages_Types (PackageTypeLongName,PackageTypeImage) Values ('Dry Cleaning', 'DryCleaning.png');");
                // This last row, 'Other', gets ID 9. Adding a new type at the end would give it ID
                // 10, while inserting one in the middle shifts the IDs of every row after it.
                GlobalClass.SQLExecute("Insert Into Packages_Types (PackageTypeLongName,PackageTypeImage) Values ('Other', 'Other.png');");
                // Queues the seeded lookup table with zero ids, as the other UpdateQueue calls do
                // for their own tables.
                GlobalClass.UpdateQueue("Packages_Types", 0, 0);
            }


            //Passwords Import
            ImportV20Passwords();

            //***********************************************************************
            WinRegistry.SetRegistryKey(regLoc, "True");
        }

        //***********************************************************************
        // NEW MODIFICATIONS FOR V3.0
        //***********************************************************************

        public static void CheckForV300FieldAdditions()
        {
            // The key follows the same step-server-database pattern as the earlier steps, with its
            // own prefix.
            string regLoc = "CheckForV300FieldAdditions-"
                + GlobalClass.sqlServer + "-" + GlobalClass.databaseID.ToString();
            // The V3.0 and later steps store the build version, not "True", so they run again once
            // per new build; e.g. version 5.2.7 gives "5.02.07".
            Version serviceVersion = Assembly.GetExecutingAssembly().GetName().Version;
            // Only Major, Minor and Build go into the string; Revision is ignored, so two builds
            // that differ only in revision share one flag and do not rerun the step. A Minor of
            // 123 prints as "123", since "00" sets only a minimum width.
            string escortVersion = serviceVersion.Major.ToString() + "." + serviceVersion.Minor.ToString("00")
                + "." + serviceVersion.Build.ToString("00");

            // As in the earlier steps, only the registry read is guarded. Later exceptions leave
            // the flag at its old value.
            try
            {
                string regValue = "";
                object regKey = WinRegistry.GetRegistryKey(regLoc);
                if (regKey != null)
                    regValue = regKey.ToString();
                // Any difference from the current build string reruns the step, so running an
                // older build after a newer one also runs it again.
                if (regValue == escortVersion)
                    return;
            }
            catch { }

            //***********************************************************************

            //Check and/or Add Field If Needed

            //New Fields For Entries Table
            if (!FieldExists("usingSTR", "Entries"))
            {
                // Only usingSTR is tested, so the twelve Entries columns and six Names columns in
                // this block are added together on the run that finds usingSTR missing, and none
                // of them is checked on its own.
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [usingSTR] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [strTranslator] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [strCommPort] [tinyint] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [strAddr1] [nvarchar](2) NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [strAddr2] [nvarchar](2) NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [usingSTRHandset] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [strDoorRelease] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [strDoorReleaseB] [nvarchar](3) NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [strDoorReleaseR] [nvarchar](3) NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [strDoorReleaseL] [real] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [strQwikID] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [strQwikIDButton] [tinyint] NULL");

                // input1dis to input6dis go in here; input7dis and input8dis come in the V3.1
                // block, and input9dis and input10dis in the V5.0 step.
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [input1dis] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [input2dis] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [input3dis] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [input4dis] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [input5dis] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [input6dis] [bit] NULL");
            }
            // Checked separately so a database that already has usingSTR but not strTranslator
            // still gets the column.
            if (!FieldExists("strTranslator", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [strTranslator] [bit] NULL");

            //New Fields For QwikID Table
            if (!FieldExists("strCallAddr1", "QwikID"))
            {
                // The two call address columns are nvarchar(2), the same width as the STR address
                // columns in Entries, STRDevices and STRInputCalls.
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[QwikID] Add [strCallAddr1] [nvarchar](2) NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[QwikID] Add [strCallAddr2] [nvarchar](2) NULL");
            }


            //New Fields For Entries Table
            if (!FieldExists("usingTT33", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [usingTT33] [bit] NULL");
            // tinyint holds 0 to 255, which bounds the station number stored here.
            if (!FieldExists("tt33Station", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [tt33Station] [tinyint] NULL");


            // Emails.resId is int, while UpdateQueue, STRDevices and most later tables use bigint
            // for resId.
            if (!TableExists("Emails"))
            {
                string sqlStatement = @"CREATE TABLE [dbo].[Emails](
                	    [id] [bigint] IDENTITY(1,1) NOT NULL,
                        [resId] [int] NULL,
                        [email] [nvarchar](100) NULL,
                     CONSTRAINT [PK_Emails] PRIMARY KEY CLUSTERED 
                    (
                    	[id] ASC
                    )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                    ) ON [PRIMARY]
                    ";
                GlobalClass.SQLExecute(sqlStatement);
            }
            // Both resId and email are NOT NULL, so every insert has to supply both;
            // ImportV250Emails does, and it runs only after this creation.
            if (!TableExists("Notification"))
            {
                string sqlStatement = @"CREATE TABLE [dbo].[Notification](
                	    [id] [bigint] IDENTITY(1,1) NOT NULL,
                        [resId] [int] NOT NULL,
                        [email] [nvarchar](100) NOT NULL,
                     CONSTRAINT [PK_Notification] PRIMARY KEY CLUSTERED 
                    (
                    	[id] ASC
                    )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                    ) ON [PRIMARY]
                    ";
                GlobalClass.SQLExecute(sqlStatement);
            }
            // All three data columns are NOT NULL, so every row in UpdateQueue must name a
            // resident, a table and a record.
            if (!TableExists("UpdateQueue"))
            {
                string sqlStatement = @"CREATE TABLE [dbo].[UpdateQueue](
                	    [id] [bigint] IDENTITY(1,1) NOT NULL,
	                    [resId] [bigint] NOT NULL,
	                    [tableName] [nvarchar](50) NOT NULL,
	                    [recordId] [bigint] NOT NULL,
                     CONSTRAINT [PK_UpdateQueue] PRIMARY KEY CLUSTERED 
                    (
	                    [id] ASC
                    )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                    ) ON [PRIMARY]
                    ";
                GlobalClass.SQLExecute(sqlStatement);
            }
            // Rows map a panel button to an STR station and button, all stored as tinyint.
            if (!TableExists("STRPanelButtons"))
            {
                string sqlStatement = @"CREATE TABLE [dbo].[STRPanelButtons](
                    [id] [bigint] IDENTITY(1,1) NOT NULL,
	                [resId] [bigint] NULL,
	                [button] [tinyint] NULL,
	                [strStation] [tinyint] NULL,
	                [strButton] [tinyint] NULL,
                 CONSTRAINT [PK_STRPanelButtons] PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                ) ON [PRIMARY]";
                GlobalClass.SQLExecute(sqlStatement);
            }
            // STRInputs is keyed by inputNum, a tinyint with no IDENTITY, so inserts must supply
            // it, each number from 0 to 255 can appear once, and later steps keep adding columns
            // to this table.
            if (!TableExists("STRInputs"))
            {
                string sqlStatement = @"CREATE TABLE [dbo].[STRInputs](
	                [inputNum] [tinyint] NOT NULL,
	                [disable] [bit] NULL,
	                [descr] [nvarchar](50) NULL,
	                [priority] [tinyint] NULL,
	                [contactType] [nvarchar](1) NULL,
	                [displayCallDown] [bit] NULL,
	                [displayAtEntries] [nvarchar](50) NULL,
	                [logEvent] [nvarchar](1) NULL,
	                [activateRelays] [nvarchar](140) NULL,
	                [delaySeconds] [smallint] NULL,
	                [waveFile] [nvarchar](100) NULL,
	                [waveRepeat] [smallint] NULL,
	                [turnOnAudio] [bit] NULL,
                 CONSTRAINT [PK_STRInputs] PRIMARY KEY CLUSTERED 
                (
	                [inputNum] ASC
                )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                ) ON [PRIMARY]";
                GlobalClass.SQLExecute(sqlStatement);
            }
            // acknowledged is added to this table by the V4.0 step.
            if (!TableExists("STRInputCalls"))
            {
                string sqlStatement = @"CREATE TABLE [dbo].[STRInputCalls](
	                [id] [bigint] IDENTITY(1,1) NOT NULL,
	                [entryId] [smallint] NULL,
	                [callTime] [datetime] NULL,
	                [closed] [bit] NULL,
	                [strCallAddr1] [nvarchar](2) NULL,
	                [strCallAddr2] [nvarchar](2) NULL,
	                [inputNum] [tinyint] NULL,
                 CONSTRAINT [PK_STRInputCalls] PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                ) ON [PRIMARY]";
                GlobalClass.SQLExecute(sqlStatement);
            }
            // hideKeyboard has its own check.
            if (!FieldExists("hideKeyboard", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [hideKeyboard] [bit] NULL");


            // displayStaff has its own check.
            if (!FieldExists("displayStaff", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [displayStaff] [bit] NULL");

            // displayQwikCAM has its own check.
            if (!FieldExists("displayQwikCAM", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [displayQwikCAM] [bit] NULL");

            // FieldExists also returns false when the table itself is missing, so this ALTER has
            // to stay after the Emails creation above; moved earlier, it would run against a table
            // that does not exist yet.
            if (!FieldExists("iPhoneDeviceId", "Emails"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Emails] Add [iPhoneDeviceId] [nvarchar](100) NULL");

            // ledOn, doorMonOn and related columns are added to STRDevices in the V3.1 block,
            // s1State and s2State in the V4.0 step, and deviceType and descr in the V5.0 step.
            if (!TableExists("STRDevices"))
            {
                string sqlStatement = @"CREATE TABLE [dbo].[STRDevices](
                    [id] [bigint] IDENTITY(1,1) NOT NULL,
                    [resId] [bigint] NULL,
                    [button] [tinyint] NULL,
                    [strAddr1] [nvarchar](2) NULL,
                    [strAddr2] [nvarchar](2) NULL,
                 CONSTRAINT [PK_STRDevices] PRIMARY KEY CLUSTERED 
                (
                    [id] ASC
                )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                ) ON [PRIMARY]";
                GlobalClass.SQLExecute(sqlStatement);
            }
            if (!FieldExists("localIP", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [localIP] [nvarchar](15) NULL");


            // Only strActiveCallAddr1 is tested; both columns are smallint here, while the STR
            // call addresses elsewhere are nvarchar(2).
            if (!FieldExists("strActiveCallAddr1", "Settings"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [strActiveCallAddr1] [smallint] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [strActiveCallAddr2] [smallint] NULL");
            }
            // TenantAccess is created by the V2.5 step. This step does not create it, so the
            // ALTERs here need that step to have run first.
            if (!FieldExists("numericalCode", "TenantAccess"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[TenantAccess] Add [numericalCode] [nvarchar](15) NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[TenantAccess] Add [accessType0] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[TenantAccess] Add [accessType1] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[TenantAccess] Add [accessType2] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[TenantAccess] Add [accessType3] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[TenantAccess] Add [accessType4] [bit] NULL");
            }

            // Only the first of the three voice columns is tested.
            if (!FieldExists("strOpenVoiceOnCall1", "Names"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [strOpenVoiceOnCall1] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [strOpenVoiceOnCall2] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [strOpenVoiceOnCall3] [bit] NULL");
            }

            // RemoteCameras.entryId is bigint, while most other entryId columns in this file are
            // smallint.
            if (!TableExists("RemoteCameras"))
            {
                string sqlStatement = @"CREATE TABLE [dbo].[RemoteCameras](
                	[id] [bigint] IDENTITY(1,1) NOT NULL,
                	[entryId] [bigint] NULL,
	                [cameraLoc] [nvarchar](100) NULL,
	                [cameraName] [nvarchar](100) NULL,
	                [cameraFormat] [nvarchar](50) NULL,
                 CONSTRAINT [PK_RemoteCameras] PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                ) ON [PRIMARY]";
                GlobalClass.SQLExecute(sqlStatement);
            }
            if (!FieldExists("firstNameSearch", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [firstNameSearch] [bit] NULL");

            // version holds up to 15 characters.
            if (!FieldExists("version", "Entries"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [version] [nvarchar](15) NULL");
            }

            // RemoteCameras is created a few statements above, so this check can rely on the table
            // existing.
            if (!FieldExists("secondCamera", "RemoteCameras"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[RemoteCameras] Add [secondCamera] [bit] NULL");
            }

            // varbinary(max) holds up to 2 GB per value. The Logs table is not created anywhere in
            // this file.
            if (!FieldExists("photo2", "Logs"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Logs] Add [photo2] [varbinary](max) NULL");
            }
            // Guarded by usingPagers alone, this block changes three tables: two Entries columns,
            // Names.capcode and two STRInputs columns. STRInputs must already exist, which the
            // creation above ensures.
            if (!FieldExists("usingPagers", "Entries"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [usingPagers] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [pagerCommPort] [tinyint] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [capcode] [nvarchar](7) NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [sendToPagers] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [capcode] [nvarchar](7) NULL");
            }
            // Rows link an STR input number to a resident for paging.
            if (!TableExists("STRInputPagers"))
            {
                string sqlStatement = @"CREATE TABLE [dbo].[STRInputPagers](
	                [id] [bigint] IDENTITY(1,1) NOT NULL,
	                [inputNum] [tinyint] NULL,
	                [resId] [bigint] NULL,
                 CONSTRAINT [PK_STRInputPagers] PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                ) ON [PRIMARY]";
                GlobalClass.SQLExecute(sqlStatement);
            }
            // Only sendToEmails is tested; the email column beside it is nvarchar(500).
            if (!FieldExists("sendToEmails", "STRInputs"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [sendToEmails] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [email] [nvarchar](500) NULL");
            }
            // Same shape as STRInputPagers, linking inputs to residents for email.
            if (!TableExists("STRInputEmails"))
            {
                string sqlStatement = @"CREATE TABLE [dbo].[STRInputEmails](
	                [id] [bigint] IDENTITY(1,1) NOT NULL,
	                [inputNum] [tinyint] NULL,
	                [resId] [bigint] NULL,
                 CONSTRAINT [PK_STRInputEmails] PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                ) ON [PRIMARY]";
                GlobalClass.SQLExecute(sqlStatement);
            }
            // messaging has its own check.
            if (!FieldExists("messaging", "Entries"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [messaging] [bit] NULL");
            }
            // displayColor holds one character.
            if (!FieldExists("displayColor", "STRInputs"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [displayColor] [nvarchar](1) NULL");
            }
            // displayNotesType is a tinyint.
            if (!FieldExists("displayNotesType", "STRInputs"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [displayNotesType] [tinyint] NULL");
            }

            if (!FieldExists("displayNotesType", "STRInputs"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [displayNotesType] [tinyint] NULL");
            }
            // Creating WelcomeButton also adds three Entries columns and three Names columns, so
            // those six columns arrive only on the run that creates this table and are never
            // checked on their own.
            if (!TableExists("WelcomeButton"))
            {
                string sqlStatement = @"CREATE TABLE [dbo].[WelcomeButton](
                	[id] [bigint] IDENTITY(1,1) NOT NULL,
                	[entryId] [smallint] NULL,
	                [relay] [nvarchar](3) NULL,
	                [relayBoard] [nvarchar](3) NULL,
	                [relayLength] [real] NULL,
	                [buttonLabel] [nvarchar](100) NULL,
	                [buttonColor] [nvarchar](11) NULL,
	                [fontColor] [nvarchar](11) NULL,
	                [buttonImage] [nvarchar](250) NULL,
                 CONSTRAINT [PK_WelcomeButton] PRIMARY KEY CLUSTERED 
                (
                	[id] ASC
                )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                ) ON [PRIMARY]";
                // The table is created before the column additions in the same block. If it
                // throws, control leaves before the Entries and Names ALTERs.
                GlobalClass.SQLExecute(sqlStatement);

                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [usingWelcomeButton] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [usingSTRCallForward] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [strCallForwardLength] [real] NULL");

                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [strForwardCall1] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [strForwardCall2] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [strForwardCall3] [bit] NULL");
            }
            // NotificationF has the same three columns and NOT NULL rules as Notification.
            if (!TableExists("NotificationF"))
            {
                string sqlStatement = @"CREATE TABLE [dbo].[NotificationF](
                	    [id] [bigint] IDENTITY(1,1) NOT NULL,
                        [resId] [int] NOT NULL,
                        [email] [nvarchar](100) NOT NULL,
                     CONSTRAINT [PK_NotificationF] PRIMARY KEY CLUSTERED 
                    (
                    	[id] ASC
                    )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                    ) ON [PRIMARY]
                    ";
                GlobalClass.SQLExecute(sqlStatement);
            }
            // notifyFamily has its own check.
            if (!FieldExists("notifyFamily", "STRInputs"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [notifyFamily] [bit] NULL");
            }
            // displaySTRMsgLED has its own check.
            if (!FieldExists("displaySTRMsgLED", "Entries"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [displaySTRMsgLED] [bit] NULL");
            }
            // input7dis guards input8dis as well.
            if (!FieldExists("input7dis", "Names"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [input7dis] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [input8dis] [bit] NULL");
            }
            // strActiveCallEntry is smallint, like the two active call address columns added to
            // Settings above.
            if (!FieldExists("strActiveCallEntry", "Settings"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [strActiveCallEntry] [smallint] NULL");
            }

            // The V3.1 columns run inside the V3.0 step and share its flag, so they are added on
            // each new build.
            CheckForV310FieldAdditions();

            // Runs after the Notification table is created above, because the imported addresses
            // go into it.
            ImportV250Emails();

            //***********************************************************************
            WinRegistry.SetRegistryKey(regLoc, escortVersion);
        }

        /// <summary>
        /// Has no flag of its own. It relies only on its existence checks and is called from the
        /// V3.0 step.
        /// </summary>
        private static void CheckForV310FieldAdditions()
        {
            // This block changes four tables and is guarded only by STRDevices.ledOn. STRDevices
            // is created earlier in the V3.0 step, which is the only caller, so the table exists
            // by the time this runs.
            if (!FieldExists("ledOn", "STRDevices"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRDevices] Add [ledOn] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRDevices] Add [doorMonOn] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRDevices] Add [dmDateTime] [datetime] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRDevices] Add [err] [bit] NULL");

                // dmCode holds up to 8 characters.
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [dmCode] [nvarchar](8) NULL");

                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [normallyClosed] [bit] NULL");

                // strDmSec is a real here and in Settings. ImportV310STRSettings reads it into an
                // int.
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [strDmSec] [real] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [canTurnOnDoorMon] [bit] NULL");
            }
            // The dial1 group is guarded by dial1 alone. Existing entries get dial1 = True only on
            // the first run, and the three Names phone columns are widened to 16 characters at the
            // same time.
            if (!FieldExists("dial1", "Entries"))
            {
                // The four Entries columns and the Names changes below all depend on this single
                // dial1 check.
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [dial1] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [noDial1Local] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [localAreaCode] [nvarchar](3) NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [dialPrefix] [nvarchar](5) NULL");
                // The update has no WHERE clause, so every existing Entries row gets dial1 = 1.
                // Rows added later keep NULL unless something else sets them.
                GlobalClass.SQLExecute("Update Entries Set dial1 = 'True';");

                // The three ALTER COLUMN statements go in one batch call.
                GlobalClass.SQLExecute(@"ALTER TABLE [dbo].[Names] ALTER COLUMN [phone1] [nvarchar](16) NULL;
                    ALTER TABLE [dbo].[Names] ALTER COLUMN [phone2] [nvarchar](16) NULL;
                    ALTER TABLE [dbo].[Names] ALTER COLUMN [phone3] [nvarchar](16) NULL;");
            }
            // accessType5 follows accessType0 to accessType4, which the V3.0 step adds when it
            // finds numericalCode missing.
            if (!FieldExists("accessType5", "TenantAccess"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[TenantAccess] Add [accessType5] [bit] NULL");
            }
            // dmShuntEnd has its own check, separate from the ledOn group.
            if (!FieldExists("dmShuntEnd", "STRDevices"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRDevices] Add [dmShuntEnd] [datetime] NULL");
            }
            // pagerWait guards all four wait columns, two for pagers and two for email.
            if (!FieldExists("pagerWait", "STRInputs"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [pagerWait] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [pagerWaitSec] [smallint] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [emailWait] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [emailWaitSec] [smallint] NULL");
            }
        }

        //***********************************************************************
        // NEW MODIFICATIONS FOR V4.0
        //***********************************************************************

        public static void CheckForV400FieldAdditions()
        {
            // Uses the same build-version flag scheme as the V3.0 step.
            string regLoc = "CheckForV400FieldAdditions-"
                + GlobalClass.sqlServer + "-" + GlobalClass.databaseID.ToString();
            // Same version string as in the V3.0 step, so both steps rerun on the same builds.
            Version serviceVersion = Assembly.GetExecutingAssembly().GetName().Version;
            string escortVersion = serviceVersion.Major.ToString() + "." + serviceVersion.Minor.ToString("00")
                + "." + serviceVersion.Build.ToString("00");

            // Only the registry read is guarded, as in the other steps.
            try
            {
                string regValue = "";
                object regKey = WinRegistry.GetRegistryKey(regLoc);
                if (regKey != null)
                    regValue = regKey.ToString();
                // Compared against the build string; a match means this build already ran the step
                // on this server and database.
                if (regValue == escortVersion)
                    return;
            }
            catch { }

            // The whole group of Settings columns is guarded by strCommPort alone. It must be
            // added before the three imports at the end of this method, which write into these
            // columns.
            if (!FieldExists("strCommPort", "Settings"))
            {
                // Several of these Settings columns share their names with Entries columns
                // (strCommPort, pagerCommPort, the email group, strDmSec, usingTT33). The three
                // imports at the end copy values from Entries into the same-named Settings
                // columns.
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [strCommPort] [tinyint] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [pagerCommPort] [tinyint] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [emailAddress] [nvarchar](100) NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [emailServer] [nvarchar](100) NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [sendCarbonCopy] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [emailUsername] [nvarchar](50) NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [emailPassword] [nvarchar](50) NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [emailSubject] [nvarchar](250) NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [emailMsg] [nvarchar](4000) NULL");
                // A real, matching Entries.strDmSec.
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [strDmSec] [real] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [usingTT33] [bit] NULL");
                // sipDomain holds up to 50 characters.
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [sipDomain] [nvarchar](50) NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [noSTRTest] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [weatherPartner] [nvarchar](50) NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [weatherLicense] [nvarchar](50) NULL");
            }
            // zip has its own check.
            if (!FieldExists("zip", "Settings"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [zip] [nvarchar](50) NULL");

            // weatherCode has its own check.
            if (!FieldExists("weatherCode", "Settings"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [weatherCode] [nvarchar](15) NULL");

            // measurementUnit holds a single character.
            if (!FieldExists("measurementUnit", "Settings"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [measurementUnit] [nvarchar](1) NULL");

            // DebugData has an identity id and a nullable text and time.
            if (!TableExists("DebugData"))
            {
                string sqlStatement = @"create table [dbo].[DebugData] (
                	[id] [bigint] IDENTITY(1,1) NOT NULL,
	                [debugText] [nvarchar](500) NULL,
	                [dateTime] [datetime] NULL,
                 CONSTRAINT [PK_DebugData] PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                ) ON [PRIMARY]";
                GlobalClass.SQLExecute(sqlStatement);
            }
            // cIndex guards the twelve Entries columns in this block. These statements name
            // Entries without [dbo], so SQL Server resolves it through the caller's default schema
            // before dbo.
            if (!FieldExists("cIndex", "Entries"))
            {
                GlobalClass.SQLExecute("Alter Table Entries Add [cIndex] [bigint] NULL");
                GlobalClass.SQLExecute("Alter Table Entries Add [blankDirOnLoad] [bit] NULL");
                GlobalClass.SQLExecute("Alter Table Entries Add [logoLocation] [bit] NULL");
                GlobalClass.SQLExecute("Alter Table Entries Add [logoFilename] [nvarchar](100) NULL");
                GlobalClass.SQLExecute("Alter Table Entries Add [usingVoIP] [bit] NULL");
                GlobalClass.SQLExecute("Alter Table Entries Add [sipUser] [nvarchar](50) NULL");
                GlobalClass.SQLExecute("Alter Table Entries Add [sipPwd] [nvarchar](50) NULL");
                GlobalClass.SQLExecute("Alter Table Entries Add [authUser] [nvarchar](50) NULL");
                GlobalClass.SQLExecute("Alter Table Entries Add [voipEchoCancel] [bit] NULL");
                GlobalClass.SQLExecute("Alter Table Entries Add [voipAGC] [bit] NULL");
                GlobalClass.SQLExecute("Alter Table Entries Add [voipMicBoost] [bit] NULL");
                GlobalClass.SQLExecute("Alter Table Entries Add [voipHandset] [bit] NULL");
            }
            // callAddr1 and callAddr2 are bigint in this table, unlike the nvarchar(2) STR
            // addresses elsewhere.
            if (!TableExists("STRPendingCalls"))
            {
                string sqlStatement = @"create table [dbo].[STRPendingCalls](
	                [id] [bigint] IDENTITY(1,1) NOT NULL,
	                [callAddr1] [bigint] NULL,
	                [callAddr2] [bigint] NULL,
	                [callType] [bigint] NULL,
	                [callDateTime] [datetime] NULL,
	                [skipDM] [bit] NULL,
                 CONSTRAINT [PK_STRPendingCalls] PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                ) ON [PRIMARY]";
                GlobalClass.SQLExecute(sqlStatement);
            }
            // STRInputCalls is created by the V3.0 step.
            if (!FieldExists("acknowledged", "STRInputCalls"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputCalls] Add [acknowledged] [bit] NULL");

            // The primary key is declared without CLUSTERED or NONCLUSTERED. On a new table with
            // no clustered index, SQL Server makes it clustered by default.
            if (!TableExists("VoIPInZone"))
            {
                string sqlStatement = @"create table [dbo].[VoIPInZone] (
                	id bigint identity (1,1) not null,
                	zoneId bigint,
                	resId bigint,
                	CONSTRAINT PK_VoIPInZone PRIMARY KEY (id)
                );";
                GlobalClass.SQLExecute(sqlStatement);
            }

            // Same short form as VoIPInZone: an identity id and a nullable zone name.
            if (!TableExists("VoIPZones"))
            {
                string sqlStatement = @"create table [dbo].[VoIPZones] (
                	id bigint identity (1,1) not null,
                	zone nvarchar(50),
                	CONSTRAINT PK_VoIPZones PRIMARY KEY (id)
                );";
                GlobalClass.SQLExecute(sqlStatement);
            }

            // voipCallId holds up to 50 characters.
            if (!FieldExists("voipCallId", "QwikID"))
            {
                GlobalClass.SQLExecute("Alter Table [dbo].[QwikID] Add [voipCallId] [nvarchar](50) NULL");
            }

            // photo is varbinary(max) and label holds up to 100 characters.
            if (!TableExists("AdditionalPhotos"))
            {
                string sqlStatement = @"create table [dbo].[AdditionalPhotos](
	                id bigint identity (1,1) not null,
	                photo [varbinary](max) NULL,
	                label [nvarchar](100) NULL,
	                resId bigint,
                 CONSTRAINT PK_AdditionalPhotos PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                ) ON [PRIMARY]";
                GlobalClass.SQLExecute(sqlStatement);
            }
            else
            {
                // This statement has no column check. Whenever the table already exists, it
                // re-declares label as nvarchar(100) on each run of this step, which happens once
                // per new build.
                GlobalClass.SQLExecute("alter table [dbo].[AdditionalPhotos] alter column [label] [nvarchar](100) NULL");
            }
            // s1State guards s2State; each holds one character.
            if (!FieldExists("s1State", "STRDevices"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRDevices] Add [s1State] [nvarchar](1) NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRDevices] Add [s2State] [nvarchar](1) NULL");
            }
            // voipAudioOut guards all four audio columns; the two volume columns are tinyint, 0 to
            // 255.
            if (!FieldExists("voipAudioOut", "Entries"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [voipAudioOut] [nvarchar](50) NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [voipAudioIn] [nvarchar](50) NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [voipVolumeOut] [tinyint] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [voipVolumeIn] [tinyint] NULL");
            }
            // takePhotos guards columns in two tables: two in Entries and photoDescr in Names.
            if (!FieldExists("takePhotos", "Entries"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [takePhotos] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [editNotes] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [photoDescr] [nvarchar](100) NULL");
            }
            // lockDirectory has its own check.
            if (!FieldExists("lockDirectory", "Entries"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [lockDirectory] [bit] NULL");
            }
            // dialAreaCode has its own check.
            if (!FieldExists("dialAreaCode", "Entries"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [dialAreaCode] [bit] NULL");
            }

            // These imports run after the Settings columns exist. Each one returns early when its
            // Settings column is already non-null, so a rerun does not overwrite it.
            ImportV310STRSettings();
            // Reads Entries.usingPagers and pagerCommPort, which the V3.0 step adds.
            ImportV310PagerSettings();
            // Reads the Entries email columns added by the V2.5 step.
            ImportV310EmailSettings();

            //***********************************************************************
            WinRegistry.SetRegistryKey(regLoc, escortVersion);
        }

        /// <summary>
        /// Uses the same build-version flag scheme as the V3.0 step.
        /// </summary>
        public static void CheckForV500FieldAdditions()
        {
            //***********************************************************************
            string regLoc = "CheckForV500FieldAdditions-"
                + GlobalClass.sqlServer + "-" + GlobalClass.databaseID.ToString();
            // Same version string as in the V3.0 and V4.0 steps.
            Version serviceVersion = Assembly.GetExecutingAssembly().GetName().Version;
            string escortVersion = serviceVersion.Major.ToString() + "." + serviceVersion.Minor.ToString("00")
                + "." + serviceVersion.Build.ToString("00");

            // Only the registry read is guarded.
            try
            {
                string regValue = "";
                object regKey = WinRegistry.GetRegistryKey(regLoc);
                if (regKey != null)
                    regValue = regKey.ToString();
                // A match means this build already ran the V5.0 step here.
                if (regValue == escortVersion)
                    return;
            }
            catch { }

            //***********************************************************************
            if (!TableExists("STRCardAccess"))
            {
                // The three card access tables are created together and guarded only by the first
                // one.
                GlobalClass.SQLExecute(@"CREATE TABLE [dbo].[STRCardAccess](
	                [id] [bigint] IDENTITY(1,1) NOT NULL,
	                [location] [nvarchar](50) NOT NULL,
	                [deviceType] [nvarchar](1) NOT NULL,
	                [strAddr1] [nvarchar](2) NOT NULL,
	                [strAddr2] [nvarchar](2) NOT NULL,
	                [doorType] [nvarchar](1) NULL,
	                [strDoorAddr1] [nvarchar](2) NULL,
	                [strDoorAddr2] [nvarchar](2) NULL,
	                [doorSeconds] [smallint] NULL,
                 CONSTRAINT [PK_STRCardAccess] PRIMARY KEY CLUSTERED 
                (
	                [id] Asc
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]");

                // Each tag is stored as five two-character address parts, all NOT NULL, plus an
                // optional description.
                GlobalClass.SQLExecute(@"CREATE TABLE [dbo].[STRCardAccessTags](
	                [id] [bigint] IDENTITY(1,1) NOT NULL,
	                [resId] [bigint] NOT NULL,
	                [addr1] [nvarchar](2) NOT NULL,
	                [addr2] [nvarchar](2) NOT NULL,
	                [addr3] [nvarchar](2) NOT NULL,
	                [addr4] [nvarchar](2) NOT NULL,
	                [addr5] [nvarchar](2) NOT NULL,
	                [descr] [nvarchar](50) NULL,
                 CONSTRAINT [PK_STRCardAccessTags] PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]");

                // Each row ties a tag to a card access location and a resident; all three ids are
                // NOT NULL.
                GlobalClass.SQLExecute(@"CREATE TABLE [dbo].[STRCardAccessTagLocations](
	                [id] [bigint] IDENTITY(1,1) NOT NULL,
	                [tagId] [bigint] NOT NULL,
	                [locId] [bigint] NOT NULL,
	                [resId] [bigint] NOT NULL,
                 CONSTRAINT [PK_STRCardAccessTagLocations] PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]");
            }
            // Existing card access rows get relay 1 only when the column is first added.
            if (!FieldExists("relay", "STRCardAccess"))
            {
                // The column is added before the update on the next line, which needs it to exist.
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRCardAccess] Add [relay] [smallint] NULL");
                // No WHERE clause, so every existing card access row gets relay 1. Rows inserted
                // later get NULL unless a value is supplied.
                GlobalClass.SQLExecute("Update [dbo].[STRCardAccess] Set relay = 1");
            }

            // disabled has its own check.
            if (!FieldExists("disabled", "STRCardAccessTags"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRCardAccessTags] Add [disabled] [bit] NULL");

            // enabled guards all fifteen columns in this block, which mirror the date, day and
            // time fields of TenantAccess under tag names.
            if (!FieldExists("enabled", "STRCardAccessTagLocations"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRCardAccessTagLocations] Add [enabled] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRCardAccessTagLocations] Add [tagDates] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRCardAccessTagLocations] Add [tagDays] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRCardAccessTagLocations] Add [tagTimes] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRCardAccessTagLocations] Add [tagStartDate] [datetime] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRCardAccessTagLocations] Add [tagEndDate] [datetime] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRCardAccessTagLocations] Add [tagStartTime] [datetime] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRCardAccessTagLocations] Add [tagEndTime] [datetime] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRCardAccessTagLocations] Add [tagMon] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRCardAccessTagLocations] Add [tagTue] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRCardAccessTagLocations] Add [tagWed] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRCardAccessTagLocations] Add [tagThr] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRCardAccessTagLocations] Add [tagFri] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRCardAccessTagLocations] Add [tagSat] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRCardAccessTagLocations] Add [tagSun] [bit] NULL");
            }

            // activateRelays2 guards five STRInputs columns; activateRelays2 is nvarchar(140), the
            // same width as activateRelays.
            if (!FieldExists("activateRelays2", "STRInputs"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [activateRelays2] [nvarchar](140) NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [relayWait] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [relayWaitSec] [smallint] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [relayWait2] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [relayWaitSec2] [smallint] NULL");
            }

            // nvarchar(2000) for the camera URL on Names.
            if (!FieldExists("ipCamURL", "Names"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [ipCamURL] [nvarchar](2000) NULL");

            // dongleStatus has its own check.
            if (!FieldExists("dongleStatus", "Settings"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [dongleStatus] [smallint] NULL");

            // The same 2000-character URL column is added to Entries, with its own check.
            if (!FieldExists("ipCamURL", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [ipCamURL] [nvarchar](2000) NULL");

            // csCommPort in Settings guards the three STRInputs columns too, so they arrive
            // together.
            if (!FieldExists("csCommPort", "Settings"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [csCommPort] [tinyint] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [sendToCS] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [csWait] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [csWaitSec] [smallint] NULL");
            }

            // usingGolmar guards both columns; the IP column holds 15 characters, enough for a
            // dotted IPv4 address.
            if (!FieldExists("usingGolmar", "Entries"))
            {
                GlobalClass.SQLExecute("Alter Table [dbo].[Entries] Add [usingGolmar] [bit] NULL");
                GlobalClass.SQLExecute("Alter Table [dbo].[Entries] Add [golmarE100IP] [nvarchar](15) NULL");
            }

            //Pager Changes
            if (!FieldExists("pagerAck", "STRInputs"))
            {
                // pagerAck guards six STRInputs columns, the STRInputsSCDaysTimes table and
                // Entries.SerialCommPort2, none of which is checked on its own.
                GlobalClass.SQLExecute("Alter Table [dbo].[STRInputs] Add [pagerAck] [bit] NULL");
                GlobalClass.SQLExecute("Alter Table [dbo].[STRInputs] Add [pagerReset] [bit] NULL");
                GlobalClass.SQLExecute("Alter Table [dbo].[STRInputs] Add [emailAck] [bit] NULL");
                GlobalClass.SQLExecute("Alter Table [dbo].[STRInputs] Add [emailReset] [bit] NULL");
                GlobalClass.SQLExecute("Alter Table [dbo].[STRInputs] Add [csDaysTimes] [bit] NULL");
                GlobalClass.SQLExecute("Alter Table [dbo].[STRInputs] Add [csDaysTimesWaitSec] [smallint] NULL");
                // Creating this table sits inside the pagerAck check, so it is made only on the
                // run that adds pagerAck.
                GlobalClass.SQLExecute(@"CREATE TABLE [dbo].[STRInputsSCDaysTimes](
	                [id] [bigint] IDENTITY(1,1) NOT NULL,
	                [inputNum] [tinyint] NOT NULL,
	                [day] [tinyint] NOT NULL,
	                [fromTime] [datetime] NOT NULL,
	                [toTime] [datetime] NOT NULL,
                 CONSTRAINT [PK_STRInputsSCDaysTimes] PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]
                ");
                // Also added only on the run that adds pagerAck.
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [SerialCommPort2] [tinyint] NULL");

            }

            // strTT33Id has its own check.
            if (!FieldExists("strTT33Id", "QwikID"))
            {
                GlobalClass.SQLExecute("Alter Table [dbo].[QwikID] Add [strTT33Id] [smallint] NULL");
            }

            // sipOutboundProxy has its own check.
            if (!FieldExists("sipOutboundProxy", "Settings"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Settings] Add [sipOutboundProxy] [nvarchar](50) NULL");
            }

            // deviceType in STRDevices also guards input9dis and input10dis in Names.
            if (!FieldExists("deviceType", "STRDevices"))
            {
                GlobalClass.SQLExecute("Alter Table [dbo].[STRDevices] Add [deviceType] [nvarchar](1) NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [input9dis] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Names] Add [input10dis] [bit] NULL");
            }

            // descr has its own check.
            if (!FieldExists("descr", "STRDevices"))
            {
                GlobalClass.SQLExecute("Alter Table [dbo].[STRDevices] Add [descr] [nvarchar](50) NULL");
            }
            // eci333Relay has its own check.
            if (!FieldExists("eci333Relay", "STRInputs"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [eci333Relay] [smallint] NULL");
            }

            // welcomeName has its own check.
            if (!FieldExists("welcomeName", "Entries"))
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[Entries] Add [welcomeName] [nvarchar](100) NULL");

            // eci333HighPriority guards all three eci333 columns.
            if (!FieldExists("eci333HighPriority", "STRInputs"))
            {
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [eci333HighPriority] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [eci333ActiveLength] [bit] NULL");
                GlobalClass.SQLExecute("ALTER TABLE [dbo].[STRInputs] Add [eci333ActiveLengthSec] [smallint] NULL");
            }
            // All Inovonics tables and both indexes are guarded by InovonicsDevices alone.
            // InovonicsDevices.id has no IDENTITY, so its ids must be supplied on insert.
            if (!TableExists("InovonicsDevices"))
            {
                // wonderUntil is stored as written; the name is not checked against anything here.
                GlobalClass.SQLExecute(@"CREATE TABLE [dbo].[InovonicsDevices](
	                [id] [bigint] NOT NULL,
	                [deviceTypeID] [bigint] NULL,
	                [input1] [bit] NULL,
	                [input2] [bit] NULL,
	                [tamper] [bit] NULL,
	                [resetReceived] [datetime] NULL,
	                [lowBattery] [bit] NULL,
	                [lastMessage] [datetime] NULL,
	                [wonderUntil] [datetime] NULL,
                 CONSTRAINT [PK_InovonicsDevices] PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]
                ");
                // Its settings columns repeat the names and types STRInputs has by this point, but
                // rows are keyed by an identity id instead of an input number.
                GlobalClass.SQLExecute(@"CREATE TABLE [dbo].[InovonicsDeviceTypes](
	                [id] [bigint] IDENTITY(1,1) NOT NULL,
	                [disable] [bit] NULL,
	                [descr] [nvarchar](50) NULL,
	                [contactType] [nvarchar](1) NULL,
	                [displayCallDown] [bit] NULL,
	                [displayAtEntries] [nvarchar](50) NULL,
	                [logEvent] [nvarchar](1) NULL,
	                [activateRelays] [nvarchar](140) NULL,
	                [delaySeconds] [smallint] NULL,
	                [waveFile] [nvarchar](100) NULL,
	                [waveRepeat] [smallint] NULL,
	                [turnOnAudio] [bit] NULL,
	                [sendToPagers] [bit] NULL,
	                [capcode] [nvarchar](7) NULL,
	                [sendToEmails] [bit] NULL,
	                [email] [nvarchar](500) NULL,
	                [displayColor] [nvarchar](1) NULL,
	                [displayNotesType] [tinyint] NULL,
	                [notifyFamily] [bit] NULL,
	                [normallyClosed] [bit] NULL,
	                [pagerWait] [bit] NULL,
	                [pagerWaitSec] [smallint] NULL,
	                [emailWait] [bit] NULL,
	                [emailWaitSec] [smallint] NULL,
	                [activateRelays2] [nvarchar](140) NULL,
	                [relayWait] [bit] NULL,
	                [relayWaitSec] [smallint] NULL,
	                [relayWait2] [bit] NULL,
	                [relayWaitSec2] [smallint] NULL,
	                [sendToCS] [bit] NULL,
	                [csWait] [bit] NULL,
	                [csWaitSec] [smallint] NULL,
	                [pagerAck] [bit] NULL,
	                [pagerReset] [bit] NULL,
	                [emailAck] [bit] NULL,
	                [emailReset] [bit] NULL,
	                [csDaysTimes] [bit] NULL,
	                [csDaysTimesWaitSec] [smallint] NULL,
                 CONSTRAINT [PK_InovonicsDeviceTypes] PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]
                ");
                // Links device types to residents for email, like STRInputEmails does for inputs.
                GlobalClass.SQLExecute(@"CREATE TABLE [dbo].[InovonicsEmails](
	                [id] [bigint] IDENTITY(1,1) NOT NULL,
	                [deviceTypeID] [bigint] NULL,
	                [resId] [bigint] NULL,
                 CONSTRAINT [PK_InovonicsEmails] PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]
                ");
                // Like STRInputCalls, but keyed by deviceId with a one-character callType.
                GlobalClass.SQLExecute(@"CREATE TABLE [dbo].[InovonicsInputCalls](
	                [id] [bigint] IDENTITY(1,1) NOT NULL,
	                [entryId] [smallint] NULL,
	                [callTime] [datetime] NULL,
	                [closed] [bit] NULL,
	                [deviceId] [bigint] NULL,
	                [callType] [nvarchar](1) NULL,
	                [acknowledged] [bit] NULL,
                 CONSTRAINT [PK_InovonicsInputCalls] PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]
                ");
                // Links device types to residents for paging.
                GlobalClass.SQLExecute(@"CREATE TABLE [dbo].[InovonicsPagers](
	                [id] [bigint] IDENTITY(1,1) NOT NULL,
	                [deviceTypeID] [bigint] NULL,
	                [resId] [bigint] NULL,
                 CONSTRAINT [PK_InovonicsPagers] PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]
                ");
                // Like STRPendingCalls, with a bigint deviceId and a one-character callType.
                GlobalClass.SQLExecute(@"CREATE TABLE [dbo].[InovonicsPendingCalls](
	                [id] [bigint] IDENTITY(1,1) NOT NULL,
	                [deviceId] [bigint] NULL,
	                [callDateTime] [datetime] NULL,
	                [callType] [nvarchar](1) NULL,
                 CONSTRAINT [PK_InovonicsPendingCalls] PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]
                ");
                // The same shape as STRInputsSCDaysTimes, keyed by deviceTypeID instead of
                // inputNum.
                GlobalClass.SQLExecute(@"CREATE TABLE [dbo].[InovonicsSCDaysTimes](
	                [id] [bigint] IDENTITY(1,1) NOT NULL,
	                [deviceTypeID] [bigint] NOT NULL,
	                [day] [tinyint] NOT NULL,
	                [fromTime] [datetime] NOT NULL,
	                [toTime] [datetime] NOT NULL,
                 CONSTRAINT [PK_InovonicsSCDaysTimes] PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]
                ");
                // Links residents to Inovonics devices; both ids are NOT NULL.
                GlobalClass.SQLExecute(@"CREATE TABLE [dbo].[InovonicsResDevices](
	                [id] [bigint] IDENTITY(1,1) NOT NULL,
	                [resId] [bigint] NOT NULL,
	                [deviceId] [bigint] NOT NULL,
                 CONSTRAINT [PK_InovonicsResDevices] PRIMARY KEY CLUSTERED 
                (
	                [id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]
                ");
                // Indexes deviceId, for lookups from a device to its residents.
                GlobalClass.SQLExecute(@"CREATE NONCLUSTERED INDEX [IX_InovonicsResDevices] ON [dbo].[InovonicsResDevices]
                (
	                [deviceId] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ");
                // Indexes resId, for lookups from a resident to their devices.
                GlobalClass.SQLExecute(@"CREATE NONCLUSTERED INDEX [IX_InovonicsResDevices_1] ON [dbo].[InovonicsResDevices]
                (
	                [resId] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ");
            }

            // requireSignature guards two Entries columns and Packages.trackingCode; Packages is
            // created by the V2.5 step.
            if (!FieldExists("requireSignature", "Entries"))
            {
                //Mail Room Changes
                GlobalClass.SQLExecute("Alter Table Entries Add [requireSignature] [bit] NULL");
                GlobalClass.SQLExecute("Alter Table Entries Add [scanPackages] [bit] NULL");
                // Names Packages without [dbo], so it resolves through the default schema.
                GlobalClass.SQLExecute("Alter Table Packages Add [trackingCode] [nvarchar](100) NULL");
            }

            // ap15CommPort guards the two phone columns, 15 characters each.
            if (!FieldExists("ap15CommPort", "Settings"))
            {
                GlobalClass.SQLExecute("Alter Table Settings Add [ap15CommPort] [tinyint] NULL");
                GlobalClass.SQLExecute("Alter Table Settings Add [ap15Phone1] [nvarchar](15) NULL");
                GlobalClass.SQLExecute("Alter Table Settings Add [ap15Phone2] [nvarchar](15) NULL");
            }

            // Zone numbers are assigned only on the run that adds csZone, so a later run does not
            // renumber anyone.
            if (!FieldExists("csZone", "Names"))
            {
                // The new column is NULL in every row at this moment, so the setup below numbers
                // every Names row.
                GlobalClass.SQLExecute("Alter Table Names Add [csZone] [nvarchar](4) NULL");

                //Setup csZone #s
                SetupCentralStationZoneNumbers();
            }

            //***********************************************************************
            WinRegistry.SetRegistryKey(regLoc, escortVersion);
        }

        //***********************************************************************
        // OTHER FUNCTIONS
        //***********************************************************************

        #region OTHER FUNCTIONS

        // **********************************************************************
        //
        // Check to see whether a column already exists
        //
        // **********************************************************************
        private static bool FieldExists(string fieldName,string tableName)
        {
            // Returns false when the query fails or returns no row, because rCount keeps -1.
            bool isField = false;

            // -1 marks "no answer": it becomes the count only if a row is read, and only a count
            // above 0 counts as found.
            int rCount = -1;
            // Matches on column and table name only, from INFORMATION_SCHEMA.COLUMNS, without any
            // schema filter.
            SQLSelect sqlC = new SQLSelect("Select Count(*) From INFORMATION_SCHEMA.COLUMNS Where COLUMN_NAME = '" + fieldName + "' And TABLE_NAME = '" + tableName + "'");
            // Only the read is inside the try. A failure while building the SQLSelect on the line
            // above is not caught here.
            try
            {
                // Count(*) always returns exactly one row, so Read fails only if the query itself
                // failed.
                if(sqlC.rdr.Read())
                    rCount = Convert.ToInt32(sqlC.rdr[0]);
            }
            catch{}
            // Close sits outside the try, so the reader is closed even when the read threw.
            sqlC.Close();

            // A count of 0 or the -1 default both give false; e.g. a table missing altogether also
            // counts as 0 and gives false.
            if(rCount > 0)
                isField = true;

            return isField;
        }

        /// <summary>
        /// Looks only at user tables (type 'U') in sysobjects. A view or other object with the same
        /// name does not count.
        /// </summary>
        private static bool TableExists(string tableName)
        {
            // Stays false unless a row comes back.
            bool isTable = false;
            // sysobjects has no schema filter here, so a user table of this name in any schema
            // counts.
            SQLSelect sqlC = new SQLSelect("Select name From sysobjects Where type = 'U' And name = '" + tableName + "'");
            try
            {
                // Any returned row counts; the name itself is not checked again.
                if(sqlC.rdr.Read())
                    isTable = true;
            }
            catch{}
            // Closed outside the try, as in FieldExists.
            sqlC.Close();

            return isTable;
        }

        // **********************************************************************
        //
        // Import Email Addresses
        //
        // ********************************************************************** 
        private static void ImportV250Emails()
        {
            // Without the old Names.email column there is nothing to import.
            if(!FieldExists("email","Names"))
                return;

            // The split is on both CR and LF, so a CRLF separator yields an empty piece, which the
            // blank check below skips.
            char[] charSplitter = new char[] {'\r','\n'};
            
            // NULL emails are excluded by the query, and empty strings by the check a few lines
            // below.
            SQLSelect sqlN = new SQLSelect("Select id, email From Names Where email Is Not Null");
            try
            {
                // Each resident row is handled in turn while this reader stays open, with the
                // inserts sent through GlobalClass.SQLExecute.
                while(sqlN.rdr.Read())
                {
                    // id is converted to long and used as both the Notification.resId and the
                    // queue id.
                    long resId = Convert.ToInt64(sqlN.rdr[0]);
                    // ToString gives the stored text of the column.
                    string emails = sqlN.rdr[1].ToString();
                    // An empty string would split into a single empty piece, so it is skipped here
                    // without splitting.
                    if(emails != "")
                    {
                        // For example "a@x\r\nb@y" splits into "a@x", "" and "b@y": three pieces,
                        // of which two are inserted.
                        string[] emailArray = emails.Split(charSplitter);
                        for(int c=0;c<emailArray.Length;c++)
                        {
                            // Trim is used only for this test. The value inserted below is not
                            // trimmed, so leading or trailing spaces around an address are kept.
                            if(emailArray[c].Trim() == "")
                                continue;
                            // Quotes are doubled so an address containing ' stays a valid SQL
                            // literal.
                            GlobalClass.SQLExecute("Insert Into Notification (resId, email) Values (" + resId.ToString() + ", '" + emailArray[c].Replace("'","''") + "')");
                            // Each imported address is queued under its resident's id.
                            GlobalClass.UpdateQueue("Notification", resId, 0);
                        }
                    }
                }
                // Clearing the old column after the import means a rerun finds no rows and adds no
                // duplicates. It is skipped if the read loop throws.
                GlobalClass.SQLExecute("Update Names Set email = Null;");
            }
            catch{}
            // Closed after the try, so the reader closes even if the loop threw.
            sqlN.Close();
        }
        // **********************************************************************
        //
        // Import STR Settings
        //
        // **********************************************************************
        private static void ImportV310STRSettings()
        {
            // Copies the STR settings from the first matching Entries row into Settings, once.
            bool settingsRecFound = false;
            // entryId doubles as the "row found" marker: it stays 0 unless a matching Entries row
            // was read.
            int entryId = 0;
            // Defaults used if the row is not read; strCommPort cannot stay 0 once a row is found,
            // because the query requires strCommPort > 0.
            int strCommPort = 0;
            int strDmSec = 0;
            // usingTT33 stays false when the Entries value is NULL, so NULL and False both skip
            // its update.
            bool usingTT33 = false;

            //Exit If Settings Table Rec Is Already Created
            SQLSelect sqlS = new SQLSelect("Select strCommPort From Settings");
            // Only the first Settings row is examined.
            try
            {
                // A non-null Settings.strCommPort is taken to mean the import has already been
                // done. An empty Settings table also reads as not found.
                if(sqlS.rdr.Read() && !sqlS.rdr.IsDBNull(0))
                    settingsRecFound = true;
            }
            catch{}
            // Closed before the Entries query runs.
            sqlS.Close();
            // Returning here skips the whole import, including usingTT33 and strDmSec, whenever
            // strCommPort is already set.
            if(settingsRecFound)
                return;

            //Pull Relevant Entries Table Data
            SQLSelect sqlE = new SQLSelect("Select entryId, strCommPort, usingTT33, strDmSec From Entries Where usingSTR = 'True' And strCommPort > 0");
            // Only the first row is read.
            try
            {
                // Without ORDER BY, SQL Server does not define which matching row comes first, so
                // with several STR entries any one of them may be copied.
                if(sqlE.rdr.Read())
                {
                    // Read by column name, so the order of columns in the SELECT does not matter.
                    entryId = Convert.ToInt32(sqlE.rdr["entryId"]);
                    // Must be greater than 0, since the query requires it.
                    strCommPort = Convert.ToInt32(sqlE.rdr["strCommPort"]);
                    // A NULL usingTT33 leaves the default false.
                    if(sqlE.rdr["usingTT33"] != DBNull.Value)
                        usingTT33 = Convert.ToBoolean(sqlE.rdr["usingTT33"]);
                    // strDmSec is a real, and converting it to int rounds to the nearest whole
                    // number, with halves going to the even neighbour; e.g. 2.5 becomes 2 and 3.5
                    // becomes 4, while 0.4 becomes 0 and is then not written.
                    if(sqlE.rdr["strDmSec"] != DBNull.Value)
                        strDmSec = Convert.ToInt32(sqlE.rdr["strDmSec"]);
                }
            }
            catch{}
            // Closed before any update is sent.
            sqlE.Close();

            // entryId stays 0 when no row matches or the read failed, and then nothing is written.
            if(entryId > 0)
            {
                // These updates have no WHERE clause, so every Settings row is changed.
                GlobalClass.SQLExecute("Update Settings Set strCommPort = " + strCommPort.ToString() + ";");

                // With an empty Settings table, these updates change no rows.
                if(usingTT33)
                    GlobalClass.SQLExecute("Update Settings Set usingTT33 = 'True';");

                // Only a positive rounded value is written, so a stored 0 or a value that rounds
                // to 0 leaves Settings.strDmSec NULL.
                if(strDmSec > 0)
                    GlobalClass.SQLExecute("Update Settings Set strDmSec = " + strDmSec.ToString() + ";");
            }
        }
        // **********************************************************************
        //
        // Import Pager Settings
        //
        // **********************************************************************
        private static void ImportV310PagerSettings()
        {
            // Same pattern as the STR import: skip if Settings.pagerCommPort is already set,
            // otherwise copy the value from the first matching entry.
            bool settingsRecFound = false;
            // As in the STR import, entryId stays 0 unless a matching row is read.
            int entryId = 0;
            // Cannot stay 0 once a row is found, because the query requires pagerCommPort > 0.
            int pagerCommPort = 0;

            //Exit If Settings Table Rec Is Already Created
            SQLSelect sqlS = new SQLSelect("Select pagerCommPort From Settings");
            // Only the first Settings row is examined.
            try
            {
                // A non-null pagerCommPort in that row ends the import.
                if(sqlS.rdr.Read() && !sqlS.rdr.IsDBNull(0))
                    settingsRecFound = true;
            }
            catch{}
            // Closed before the early return, so the reader never stays open.
            sqlS.Close();
            // Returns without touching Settings when the value is already there.
            if(settingsRecFound)
                return;

            //Pull Relevant Entries Table Data
            SQLSelect sqlE = new SQLSelect("Select entryId, pagerCommPort From Entries Where usingPagers = 'True' And pagerCommPort > 0");
            // Only the read is guarded. A failing query leaves entryId at 0, so nothing is
            // written.
            try
            {
                // Only the first matching entry is used; with several, which one comes first is
                // not defined without ORDER BY.
                if(sqlE.rdr.Read())
                {
                    // The id is kept only as the "row found" marker.
                    entryId = Convert.ToInt32(sqlE.rdr["entryId"]);
                    // Always greater than 0 here, since the query requires it.
                    pagerCommPort = Convert.ToInt32(sqlE.rdr["pagerCommPort"]);
                }
            }
            catch{}
            // Closed before the update.
            sqlE.Close();

            // No WHERE clause, so every Settings row gets the value.
            if(entryId > 0)
                GlobalClass.SQLExecute("Update Settings Set pagerCommPort = " + pagerCommPort.ToString() + ";");
        }
        // **********************************************************************
        //
        // Import Email Settings
        //
        // **********************************************************************
        private static void ImportV310EmailSettings()
        {
            // Same pattern as the other imports: skip if Settings.emailAddress is already set,
            // otherwise copy all email fields from the first entry with a non-empty address.
            bool settingsRecFound = false;
            // As in the other imports, entryId stays 0 unless a row is read.
            int entryId = 0;
            // The strings default to empty, which is also what a NULL column produces below.
            string emailAddress = "";
            string emailServer = "";
            // Stays false when the Entries value is NULL.
            bool sendCarbonCopy = false;
            string emailUsername = "";
            // The password is copied as text, like the other email fields.
            string emailPassword = "";
            string emailSubject = "";
            // emailMsg can be up to 4000 characters, the width of both the Entries and Settings
            // columns.
            string emailMsg = "";

            //Exit If Settings Table Rec Is Already Created
            SQLSelect sqlS = new SQLSelect("Select emailAddress From Settings");
            // Only the first Settings row is examined.
            try
            {
                // A non-null emailAddress ends the import, even an empty string, since only NULL
                // reads as not found.
                if(sqlS.rdr.Read() && !sqlS.rdr.IsDBNull(0))
                    settingsRecFound = true;
            }
            catch{}
            // Closed before the Entries query.
            sqlS.Close();
            // Returns without reading Entries when Settings already has an address.
            if(settingsRecFound)
                return;

            //Pull Relevant Entries Table Data
            SQLSelect sqlE = new SQLSelect("Select entryId, emailAddress, emailServer, sendCarbonCopy, emailUsername, emailPassword, " +
                "emailSubject, emailMsg From Entries Where emailAddress <> ''");
            // The <> '' test also drops NULL addresses, because a comparison with NULL is never
            // true.
            try
            {
                // Only the first matching row is used; which row comes first is not defined
                // without ORDER BY.
                if(sqlE.rdr.Read())
                {
                    // Kept only as the "row found" marker for the update below.
                    entryId = Convert.ToInt32(sqlE.rdr["entryId"]);
                    // Null columns become "" through ToString, so the update below writes empty
                    // strings rather than NULL.
                    emailAddress = sqlE.rdr["emailAddress"].ToString();
                    // A NULL server becomes "".
                    emailServer = sqlE.rdr["emailServer"].ToString();
                    // A NULL value leaves the default false.
                    if(sqlE.rdr["sendCarbonCopy"] != DBNull.Value)
                        sendCarbonCopy = Convert.ToBoolean(sqlE.rdr["sendCarbonCopy"]);
                    // A NULL username becomes "".
                    emailUsername = sqlE.rdr["emailUsername"].ToString();
                    // A NULL password becomes "".
                    emailPassword = sqlE.rdr["emailPassword"].ToString();
                    // A NULL subject becomes "".
                    emailSubject = sqlE.rdr["emailSubject"].ToString();
                    // A NULL message becomes "".
                    emailMsg = sqlE.rdr["emailMsg"].ToString();
                }
            }
            catch{}
            // Closed before the update is sent.
            sqlE.Close();

            // All seven fields are written together, and only when a row was found.
            if(entryId > 0)
            {
                // Every text value has its ' doubled so it stays a valid SQL literal.
                // sendCarbonCopy.ToString gives "True" or "False", which SQL Server converts to
                // bit. There is no WHERE clause, so every Settings row is changed.
                GlobalClass.SQLExecute("Update Settings Set emailAddress = '" + emailAddress.Replace("'","''") + "', " + 
                    "emailServer = '" + emailServer.Replace("'","''") + "', " + 
                    "sendCarbonCopy = '" + sendCarbonCopy.ToString() + "', " + 
                    "emailUsername = '" + emailUsername.Replace("'","''") + "', " + 
                    "emailPassword = '" + emailPassword.Replace("'","''") + "', " + 
                    "emailSubject = '" + emailSubject.Replace("'","''") + "', " + 
                    "emailMsg = '" + emailMsg.Replace("'","''") + "';");
            }
        }
        // **********************************************************************
        //
        // Import Passwords
        //
        // **********************************************************************
        private static void ImportV20Passwords()
        {
            // Without the old password1 column there is nothing to import.
            if(!FieldExists("password1","Names"))
                return;
            
            // <> '' is never true for NULL, so a row is selected only if at least one password
            // column holds non-empty text.
            SQLSelect sqlN = new SQLSelect("Select id, password1, password2, password3, password4 From Names Where password1 <> '' Or password2 <> '' Or password3 <> '' Or password4 <> ''");
            try
            {
                // One resident row per pass, while this reader stays open.
                while(sqlN.rdr.Read())
                {
                    // id becomes the resId of every code made for this row.
                    long resId = Convert.ToInt64(sqlN.rdr[0]);
                    // Each non-empty passwordN becomes one TenantAccess code named "Code N"; e.g.
                    // password3 gives "Code 3".
                    for(int x = 1;x<=4;x++)
                    {
                        // The column is read by building its name; a NULL value gives "" through
                        // ToString and is skipped.
                        string password = sqlN.rdr["password" + x.ToString()].ToString();
                        // Empty slots create nothing, so a resident with password1 and password3
                        // set gets two codes, "Code 1" and "Code 3".
                        if(password != "")
                        {
                            // The start and end dates are both the import day, and the times cover
                            // the whole day, 12:00 AM to 11:59 PM. All date, day and time
                            // restriction flags are False.
                            string dateString = DateTime.Now.ToString("M/d/yyyy");
                            // The code text has its ' doubled. The dates use month/day/year
                            // without leading zeros, and all seven weekday flags are written as
                            // 'False'.
                            GlobalClass.SQLExecute("Insert Into TenantAccess (resId, code, descr, codeDates, codeDays, " + 
                                "codeTimes, codeStartDate, codeEndDate, codeStartTime, codeEndTime, codeMon, codeTue, codeWed, " + 
                                "codeThr, codeFri, codeSat, codeSun) Values (" + 
                                resId.ToString() + ", '" + password.Replace("'","''") + "', 'Code " + x.ToString() + "', 'False', 'False', 'False', '" + 
                                dateString + "', '" + dateString + "', '12:00 AM', '11:59 PM', 'False', 'False', 'False', 'False', 'False', 'False', 'False');");
                                // One queue call per code created, so a resident with three
                                // passwords is queued three times.
                                GlobalClass.UpdateQueue("TenantAccess", resId, 0);
                        }
                    }
                }
                // Blanking the old columns means a rerun selects no rows and creates no duplicate
                // codes. It is skipped if the loop throws.
                GlobalClass.SQLExecute("Update Names Set password1 = '', password2 = '', password3 = '', password4 = '';");
            }
            catch{}
            // Closed after the try, so it runs even if the loop threw.
            sqlN.Close();
        }

        /// <summary>
        /// Gives every Names row without a csZone a four-digit zone in read order, starting at
        /// 0001.
        /// </summary>
        private static void SetupCentralStationZoneNumbers()
        {
            // Goes up by one per row read, so the first row gets 1.
            int zoneNumber = 0;
            // Counts the statements in the current batch, reset to 0 after each send.
            int batchCount = 0;
            // The filter is on csZone Is Null, so rows that already have a zone are not
            // renumbered.
            string sqlStatement = "Select id From Names  Where csZone Is Null";
            // The query is passed into SQLSelect before the variable is reused below.
            SQLSelect sqlN = new SQLSelect(sqlStatement);
            // The same variable now collects the batched UPDATE statements.
            sqlStatement = "";
            // A failure inside the loop is swallowed. Statements still collected but not sent are
            // lost, so those rows keep a NULL csZone.
            try
            {
                // Each read row adds one UPDATE to the current batch.
                while(sqlN.rdr.Read())
                {
                    // With the cap below, rows 10000 and later all get "9999" too.
                    zoneNumber++;
                    // Counted before the batch-size test below, so the 25th statement triggers a
                    // send.
                    batchCount++;
                    // Numbers stop at 9999, so every row after the 9999th also gets "9999".
                    if(zoneNumber > 9999)
                        zoneNumber = 9999;
                    // The row id picks out the row the UPDATE changes.
                    long resId = Convert.ToInt64(sqlN.rdr[0]);
                    // Numbers are zero-padded to four characters to fit nvarchar(4); e.g. 7 gives
                    // "0007".
                    sqlStatement += "Update Names Set csZone = '" + zoneNumber.ToString("0000") + "' Where id = " + resId.ToString() + ";";
                    // Updates are sent in batches of 25 statements. The remainder after the loop
                    // is sent on its own.
                    if(batchCount >= 25)
                    {
                        // For example, 60 rows are sent as two batches of 25 here and a final
                        // batch of 10 after the loop.
                        GlobalClass.SQLExecute(sqlStatement);
                        // Cleared so the next batch starts empty.
                        sqlStatement = "";
                        // Reset together with the statement text, so the count and the text stay
                        // in step.
                        batchCount = 0;
                    }
                }
                // Sends the remainder, fewer than 25 statements, and sends nothing when the row
                // count was an exact multiple of 25.
                if(sqlStatement != "")
                    GlobalClass.SQLExecute(sqlStatement);
            }
            catch { }
            // Closed after the try, whether or not the loop threw.
            sqlN.Close();
        }

        #endregion
    }
}
