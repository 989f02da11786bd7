-- The blazeDB database: tables, views, stored procedures and the rows a fresh install needs.
-- Run it in an empty database named blazeDB (SQL Server 2008 or later); batches are separated by GO.
-- The tables and columns are those of the LINQ to SQL entity classes in ../src, the procedures those
-- named by the FunctionAttributes of BlazeDBDataContext.cs. Statements end with semicolons and have no
-- blank lines inside (the stand-in in stubs/SqlServer, like LINQ to SQL, takes one as a statement end).

CREATE TABLE [dbo].[UserIdentity] (
    [Id]       INT IDENTITY (1, 1) NOT NULL PRIMARY KEY,
    [uuid]     NCHAR (36) NOT NULL,
    [nickname] VARCHAR (36) NULL
);
GO
CREATE TABLE [dbo].[Team] (
    [Id]       INT IDENTITY (1, 1) NOT NULL PRIMARY KEY,
    [TeamName] VARCHAR (50) NULL,
    [OwnerID]  INT NOT NULL,
    CONSTRAINT [FK_Team_UserIdentity] FOREIGN KEY ([OwnerID]) REFERENCES [dbo].[UserIdentity] ([Id])
);
GO
CREATE TABLE [dbo].[TeamMember] (
    [Id]     INT IDENTITY (1, 1) NOT NULL PRIMARY KEY,
    [TeamID] INT NOT NULL,
    [UIID]   INT NOT NULL,
    CONSTRAINT [FK_TeamMember_Team] FOREIGN KEY ([TeamID]) REFERENCES [dbo].[Team] ([Id]),
    CONSTRAINT [FK_TeamMember_UserIdentity] FOREIGN KEY ([UIID]) REFERENCES [dbo].[UserIdentity] ([Id])
);
GO
CREATE TABLE [dbo].[ContestList] (
    [Id]              INT IDENTITY (1, 1) NOT NULL PRIMARY KEY,
    [Contest]         VARCHAR (50) NULL,
    [LevelNumber]     INT NOT NULL,
    [BeginDate]       DATETIME NULL,
    [EndDate]         DATETIME NULL,
    [ContestViewName] VARCHAR (150) NULL
);
GO
CREATE TABLE [dbo].[UserPointsForContest] (
    [Id]              INT IDENTITY (1, 1) NOT NULL PRIMARY KEY,
    [UIID]            INT NOT NULL,
    [ContestID]       INT NOT NULL,
    [Points]          INT NULL,
    [LastUpdatedDate] DATETIME NULL,
    CONSTRAINT [FK_UserPointsForContest_UserIdentity] FOREIGN KEY ([UIID]) REFERENCES [dbo].[UserIdentity] ([Id]),
    CONSTRAINT [FK_UserPointsForContest_ContestList] FOREIGN KEY ([ContestID]) REFERENCES [dbo].[ContestList] ([Id])
);
GO
CREATE TABLE [dbo].[JenkinsServerForTeam] (
    [Id]     INT IDENTITY (1, 1) NOT NULL PRIMARY KEY,
    [TeamId] INT NOT NULL,
    [Url]    VARCHAR (MAX) NOT NULL,
    CONSTRAINT [FK_JenkinsServerForTeam_Team] FOREIGN KEY ([TeamId]) REFERENCES [dbo].[Team] ([Id])
);
GO
CREATE TABLE [dbo].[JenkinsJobForTeam] (
    [Id]     INT IDENTITY (1, 1) NOT NULL PRIMARY KEY,
    [TeamId] INT NOT NULL,
    [Url]    VARCHAR (MAX) NOT NULL,
    CONSTRAINT [FK_JenkinsJobForTeam_Team] FOREIGN KEY ([TeamId]) REFERENCES [dbo].[Team] ([Id])
);
GO
CREATE TABLE [dbo].[EventClassification] (
    [Id]                  INT IDENTITY (1, 1) NOT NULL PRIMARY KEY,
    [EventName]           VARCHAR (150) NOT NULL,
    [Classification]      VARCHAR (50) NOT NULL,
    [ClassificationLevel] INT NOT NULL,
    [Points]              INT NOT NULL
);
GO
CREATE TABLE [dbo].[WorkItemQuerySpecification] (
    [Id]                INT IDENTITY (1, 1) NOT NULL PRIMARY KEY,
    [TeamProjectName]   VARCHAR (150) NOT NULL,
    [WorkItemType]      VARCHAR (64) NOT NULL,
    [WiqlSpecification] VARCHAR (MAX) NOT NULL,
    [EventName]         VARCHAR (150) NOT NULL
);
GO
CREATE TABLE [dbo].[Log] (
    [Id]                BIGINT IDENTITY (1, 1) NOT NULL PRIMARY KEY,
    [EventDate]         DATETIME NOT NULL,
    [EventName]         VARCHAR (150) NOT NULL,
    [TypeName]          VARCHAR (50) NOT NULL,
    [ArtifactReference] VARCHAR (MAX) NULL,
    [UIID]              INT NOT NULL,
    CONSTRAINT [FK_Log_UserIdentity] FOREIGN KEY ([UIID]) REFERENCES [dbo].[UserIdentity] ([Id])
);
GO
CREATE TABLE [dbo].[TeamLog] (
    [Id]         BIGINT IDENTITY (1, 1) NOT NULL PRIMARY KEY,
    [Timestamp]  DATETIME NULL,
    [TeamId]     INT NULL,
    [ArtifactId] VARCHAR (MAX) NOT NULL,
    [EventName]  VARCHAR (150) NULL,
    [EventData]  VARCHAR (MAX) NOT NULL,
    CONSTRAINT [FK_TeamLog_Team] FOREIGN KEY ([TeamId]) REFERENCES [dbo].[Team] ([Id])
);
GO
CREATE TABLE [dbo].[TeamPointsForContest] (
    [Id]              INT IDENTITY (1, 1) NOT NULL PRIMARY KEY,
    [ContestId]       INT NOT NULL,
    [TeamId]          INT NOT NULL,
    [Points]          INT NOT NULL,
    [LastUpdatedDate] DATETIME NULL,
    CONSTRAINT [FK_TeamPointsForContest_ContestList] FOREIGN KEY ([ContestId]) REFERENCES [dbo].[ContestList] ([Id]),
    CONSTRAINT [FK_TeamPointsForContest_Team] FOREIGN KEY ([TeamId]) REFERENCES [dbo].[Team] ([Id])
);
GO
-- Users' points in the contests open now.
CREATE VIEW [dbo].[CurrentLeaderboardView]
AS
SELECT [u].[nickname], [p].[Points]
FROM [dbo].[UserPointsForContest] AS [p]
    INNER JOIN [dbo].[UserIdentity] AS [u] ON [u].[Id] = [p].[UIID]
    INNER JOIN [dbo].[ContestList] AS [c] ON [c].[Id] = [p].[ContestID]
WHERE [c].[BeginDate] <= GETUTCDATE() AND [c].[EndDate] > GETUTCDATE();
GO
-- Users' points for a contest, highest first.
CREATE PROCEDURE [dbo].[LeaderboardForContestProc]
    @contestID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT [u].[nickname], [p].[Points]
    FROM [dbo].[UserPointsForContest] AS [p]
        INNER JOIN [dbo].[UserIdentity] AS [u] ON [u].[Id] = [p].[UIID]
    WHERE [p].[ContestID] = @contestID
    ORDER BY [p].[Points] DESC;
END
GO
-- Points for a contest of a team's members and its owner, highest first.
CREATE PROCEDURE [dbo].[LeaderboardForTeamAndContestProc]
    @teamName VARCHAR (50),
    @contestID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT [u].[nickname], [p].[Points]
    FROM [dbo].[UserPointsForContest] AS [p]
        INNER JOIN [dbo].[UserIdentity] AS [u] ON [u].[Id] = [p].[UIID]
    WHERE [p].[ContestID] = @contestID
        AND [p].[UIID] IN (
            SELECT [m].[UIID] FROM [dbo].[TeamMember] AS [m]
                INNER JOIN [dbo].[Team] AS [t] ON [t].[Id] = [m].[TeamID]
            WHERE [t].[TeamName] = @teamName
            UNION
            SELECT [t].[OwnerID] FROM [dbo].[Team] AS [t] WHERE [t].[TeamName] = @teamName)
    ORDER BY [p].[Points] DESC;
END
GO
-- A user's points for a contest as last pushed; no row when none were pushed.
CREATE PROCEDURE [dbo].[UserPointsForContestProc]
    @uiid INT,
    @contestID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT [p].[Points]
    FROM [dbo].[UserPointsForContest] AS [p]
    WHERE [p].[UIID] = @uiid AND [p].[ContestID] = @contestID;
END
GO
-- A user's pushed points for a contest, to rebuild the local points repository: always one row,
-- with 0 when nothing was pushed.
CREATE PROCEDURE [dbo].[UserPointsForContestPointsRepoRecoveryProc]
    @uiid INT,
    @contestID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ISNULL((SELECT SUM([p].[Points]) FROM [dbo].[UserPointsForContest] AS [p]
        WHERE [p].[UIID] = @uiid AND [p].[ContestID] = @contestID), 0) AS [Points];
END
GO
-- Teams for a contest: the team's name as nickname and the average of its members' points.
CREATE PROCEDURE [dbo].[LeaderboardForTeamsProc]
    @contestID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT [t].[TeamName] AS [nickname], AVG([p].[Points]) AS [Points]
    FROM [dbo].[Team] AS [t]
        INNER JOIN [dbo].[TeamMember] AS [m] ON [m].[TeamID] = [t].[Id]
        INNER JOIN [dbo].[UserPointsForContest] AS [p] ON [p].[UIID] = [m].[UIID] AND [p].[ContestID] = @contestID
    GROUP BY [t].[Id], [t].[TeamName]
    ORDER BY [Points] DESC;
END
GO
-- The @commandKey commands most used during the contest by the team's leaders, that is its members
-- and owner who have points in the contest (the users its leaderboard shows): the event name as
-- nickname and the number of uses as Points, most used first.
CREATE PROCEDURE [dbo].[TopCommandsForLeadersProc]
    @teamName VARCHAR (50),
    @contest INT,
    @commandKey INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP (@commandKey) [l].[EventName] AS [nickname], COUNT(*) AS [Points]
    FROM [dbo].[Log] AS [l]
        INNER JOIN [dbo].[ContestList] AS [c] ON [c].[Id] = @contest
    WHERE [l].[EventDate] >= [c].[BeginDate] AND [l].[EventDate] < [c].[EndDate]
        AND [l].[UIID] IN (
            SELECT [p].[UIID] FROM [dbo].[UserPointsForContest] AS [p]
            WHERE [p].[ContestID] = @contest AND [p].[Points] > 0
                AND [p].[UIID] IN (
                    SELECT [m].[UIID] FROM [dbo].[TeamMember] AS [m]
                        INNER JOIN [dbo].[Team] AS [t] ON [t].[Id] = [m].[TeamID]
                    WHERE [t].[TeamName] = @teamName
                    UNION
                    SELECT [t].[OwnerID] FROM [dbo].[Team] AS [t] WHERE [t].[TeamName] = @teamName))
    GROUP BY [l].[EventName]
    ORDER BY COUNT(*) DESC;
END
GO
-- Teams' build points for a contest (TeamPointsForContest): the team's name as nickname.
CREATE PROCEDURE [dbo].[LeaderboardForJenkinsProc]
    @contestID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT [t].[TeamName] AS [nickname], [tp].[Points]
    FROM [dbo].[TeamPointsForContest] AS [tp]
        INNER JOIN [dbo].[Team] AS [t] ON [t].[Id] = [tp].[TeamId]
    WHERE [tp].[ContestId] = @contestID
    ORDER BY [tp].[Points] DESC;
END
GO
-- The identity that owns abandoned teams (TeamViewModel.OrphanOwnerId).
SET IDENTITY_INSERT [dbo].[UserIdentity] ON;
INSERT INTO [dbo].[UserIdentity] ([Id], [uuid], [nickname])
VALUES (4, N'00000000-0000-0000-0000-000000000004', 'Orphaned teams');
SET IDENTITY_INSERT [dbo].[UserIdentity] OFF;
GO
-- Contests: Id 1 is open from 2026 to the end of 2030 and scores level 1 events, Id 2 was in 2025 and
-- scored level 2 events. Both show the current leaderboard view.
INSERT INTO [dbo].[ContestList] ([Contest], [LevelNumber], [BeginDate], [EndDate], [ContestViewName])
VALUES ('Current', 1, '2026-01-01 00:00:00', '2031-01-01 00:00:00', '[dbo].[CurrentLeaderboardView]'),
    ('Pilot 2025', 2, '2025-01-01 00:00:00', '2026-01-01 00:00:00', '[dbo].[CurrentLeaderboardView]');
GO
-- Work-item queries for the TFS source. Generic rows serve every project without rows of its own;
-- @project and @timestamp are the parameters of WorkItemQuerySpecification.GetQueryParameters.
INSERT INTO [dbo].[WorkItemQuerySpecification] ([TeamProjectName], [WorkItemType], [WiqlSpecification], [EventName])
VALUES ('Generic', 'Bug', 'SELECT [System.Id], [System.ChangedDate] FROM WorkItems WHERE [System.TeamProject] = @project AND [System.WorkItemType] = ''Bug'' AND [System.State] = ''Closed'' AND [System.ChangedDate] > @timestamp', 'TFS.BugClosed'),
    ('Generic', 'Task', 'SELECT [System.Id], [System.ChangedDate] FROM WorkItems WHERE [System.TeamProject] = @project AND [System.WorkItemType] = ''Task'' AND [System.State] = ''Closed'' AND [System.ChangedDate] > @timestamp', 'TFS.TaskClosed');
GO
-- Event classification seed rows
-- EventName, Classification, ClassificationLevel (the LevelNumber of the contests it scores for), Points.
-- The events the recorder logs (Configuration/CommandGUIDs.xml, the window, caret, scroll and test events),
-- the TFS specs' events and the Jenkins team log's "Build".
INSERT INTO [dbo].[EventClassification] ([EventName], [Classification], [ClassificationLevel], [Points])
VALUES ('Blaze.Session.Start', 'Session', 1, 1),
    ('Edit.Copy', 'Edit', 1, 1),
    ('Edit.Cut', 'Edit', 1, 1),
    ('Edit.Delete', 'Edit', 1, 1),
    ('Edit.Paste', 'Edit', 1, 1),
    ('Edit.Redo', 'Edit', 1, 1),
    ('Edit.Undo', 'Edit', 1, 1),
    ('Edit.Find', 'Navigation.Unstructured', 1, 1),
    ('Edit.GoTo', 'Navigation.Structured', 1, 2),
    ('Edit.GoToDefinition', 'Navigation.Structured', 1, 3),
    ('View.CodeNavigationWindow', 'Navigation.Structured', 1, 3),
    ('View.File', 'Navigation.Unstructured', 1, 1),
    ('View.OnChangeCaretLine', 'Navigation.Unstructured', 1, 1),
    ('View.OnChangeScrollInfo', 'Navigation.Unstructured', 1, 1),
    ('View.Solution Explorer', 'View', 1, 1),
    ('File.SaveSelectedItems', 'File', 1, 1),
    ('File.SaveAll', 'File', 1, 1),
    ('Build.BuildSolution', 'Build', 1, 5),
    ('Build.RebuildSolution', 'Build', 1, 5),
    ('Build.BuildBegin', 'Build', 1, 2),
    ('Build.BuildDone', 'Build', 1, 1),
    ('Debug.Start', 'Debug', 1, 1),
    ('Debug.StopDebugging', 'Debug', 1, 1),
    ('Debug.StepInto', 'Debug', 1, 1),
    ('Debug.StepOver', 'Debug', 1, 1),
    ('Debug.StepOut', 'Debug', 1, 1),
    ('Debug.ToggleBreakpoint', 'Debug', 1, 1),
    ('Debug.Debug Run Mode', 'Debug', 1, 1),
    ('Debug.Debug Break Mode', 'Debug', 1, 1),
    ('Debug.Debug Design Mode', 'Debug', 1, 1),
    ('Test.Session.Start', 'Test', 1, 1),
    ('Test.TestCase.End', 'Test', 1, 2),
    ('Test.TestCase.Failed', 'Test', 1, 1),
    ('TFS.BugClosed', 'TFS', 1, 20),
    ('TFS.TaskClosed', 'TFS', 1, 10),
    ('Build', 'Build', 1, 10),
    ('Blaze.Session.Start', 'Session', 2, 1),
    ('Edit.Copy', 'Edit', 2, 1),
    ('Edit.Cut', 'Edit', 2, 1),
    ('Edit.Delete', 'Edit', 2, 1),
    ('Edit.Paste', 'Edit', 2, 1),
    ('Edit.Redo', 'Edit', 2, 1),
    ('Edit.Undo', 'Edit', 2, 1),
    ('Edit.Find', 'Navigation', 2, 1),
    ('Edit.GoTo', 'Navigation', 2, 2),
    ('Edit.GoToDefinition', 'Navigation', 2, 3),
    ('View.CodeNavigationWindow', 'Navigation', 2, 3),
    ('View.File', 'Navigation', 2, 1),
    ('View.OnChangeCaretLine', 'Navigation', 2, 1),
    ('View.OnChangeScrollInfo', 'Navigation', 2, 1),
    ('View.Solution Explorer', 'Navigation', 2, 1),
    ('File.SaveSelectedItems', 'File', 2, 1),
    ('File.SaveAll', 'File', 2, 1),
    ('Build.BuildSolution', 'Build', 2, 3),
    ('Build.RebuildSolution', 'Build', 2, 3),
    ('Build.BuildBegin', 'Build', 2, 2),
    ('Build.BuildDone', 'Build', 2, 1),
    ('Debug.Start', 'Debug', 2, 1),
    ('Debug.StopDebugging', 'Debug', 2, 1),
    ('Debug.StepInto', 'Debug', 2, 1),
    ('Debug.StepOver', 'Debug', 2, 1),
    ('Debug.StepOut', 'Debug', 2, 1),
    ('Debug.ToggleBreakpoint', 'Debug', 2, 1),
    ('Debug.Debug Run Mode', 'Debug', 2, 1),
    ('Debug.Debug Break Mode', 'Debug', 2, 1),
    ('Debug.Debug Design Mode', 'Debug', 2, 1),
    ('Test.Session.Start', 'Test', 2, 1),
    ('Test.TestCase.End', 'Test', 2, 2),
    ('Test.TestCase.Failed', 'Test', 2, 1),
    ('TFS.BugClosed', 'TFS', 2, 15),
    ('TFS.TaskClosed', 'TFS', 2, 5),
    ('Build', 'Build', 2, 5);
GO
