CREATE TABLE [DataProcessingActivity] (
    [ActivityId] NVARCHAR(50) NOT NULL PRIMARY KEY,
    [ActivityName] NVARCHAR(255) NOT NULL,
    [ActivityDescription] NVARCHAR(MAX) NULL,
    [ActivityCreatedDate] DATETIME NOT NULL,
    [ActivityUpdatedDate] DATETIME NOT NULL
);

CREATE TABLE [DataProcessingConsent] (
    [ConsentActivityId] NVARCHAR(50) NOT NULL,
    [ConsentSubjectId] NVARCHAR(255) NOT NULL,
    [ConsentSubjectType] NVARCHAR(50) NOT NULL,
    [ConsentStatus] INT NOT NULL,
    [ConsentCreatedDate] DATETIME NOT NULL,
    [ConsentUpdatedDate] DATETIME NOT NULL,
    [ConsentRequestUrl] NVARCHAR(MAX) NULL,
    [ConsentRequestUserAgent] NVARCHAR(250) NULL,
    [ConsentRequestUserHostAddress] NVARCHAR(50) NULL,
    [ConsentChecksum] NVARCHAR(128) NULL,
    PRIMARY KEY ([ConsentActivityId], [ConsentSubjectId], [ConsentSubjectType])
);
