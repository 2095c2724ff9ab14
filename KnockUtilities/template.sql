-- The tables of template.mdb, the empty database that a repair copies and a new install starts from.
CREATE TABLE addressStatus (
	ID INTEGER PRIMARY KEY AUTOINCREMENT,
	emailAddress VARCHAR(150) UNIQUE,
	emailName VARCHAR(64),
	name VARCHAR(50),
	server VARCHAR(64),
	subject VARCHAR(245),
	knockDelete VARCHAR(50),
	numMessagesReceived INT,
	status INT,
	firstReceivedDate DATETIME,
	lastReceivedDate DATETIME,
	lastServer VARCHAR(64),
	returnPath VARCHAR(100),
	ipAddresses VARCHAR(100)
);
CREATE TABLE serversTable (
	server VARCHAR(64) PRIMARY KEY,
	status VARCHAR(50),
	listServ BIT
);
CREATE TABLE secretTable (
	secret VARCHAR(100) PRIMARY KEY,
	count INT,
	days INT,
	created DATETIME,
	[select] BIT
);
CREATE TABLE settings (
	ID INT PRIMARY KEY,
	username VARCHAR(64),
	password VARCHAR(50),
	popServer VARCHAR(64),
	smtpServer VARCHAR(64),
	emailAddress VARCHAR(150),
	popPort INT,
	smtpPort INT,
	sendEmailRecievedMessage BIT,
	sendKnockItTagLine BIT,
	allowCodedSubject BIT,
	secretSubjectCode VARCHAR(100),
	secretCodeDays INT,
	deleteOldCheck BIT,
	deniedAddressDays INT,
	pendingEmailDays INT,
	trialInstallDate DATETIME,
	lastCheckDate DATETIME,
	myEmailNotification VARCHAR(255),
	knockItTagLine VARCHAR(255),
	subjectText VARCHAR(250),
	deniedDays INT,
	registered BIT,
	registeredDate DATETIME,
	registrationCode VARCHAR(50)
);
INSERT INTO settings VALUES (1, 'NoSmtpLogin', 'NoSmtpLogin', 'none', 'none', 'none', 110, 25, 1, 1, 0,
	'No Secret', 30, 1, 30, 7, '2026-01-01 00:00:00', '2026-01-01 00:00:00', 'none', 'none',
	'Your message was received', 30, 0, '2026-01-01 00:00:00', 'none');
