-- Part 021 (Ixvavik.Notification): the tables its plain-SQL jobs use.
-- Unquoted names, so the code's mixed- and upper-case SQL names reach these lower-case tables.
--
-- Not here: the stored procedures of Ixvavik.Notification.DataAccess (INSERT_MESSAGE, GET_INTERVALS,
-- GET_DELIVERIES, ...). DataAccess names them <schema>. + package + .NAME, and the package is empty on
-- every engine but Oracle, so on PostgreSQL the name comes out as "nornenia..GET_INTERVALS", which
-- PostgreSQL cannot parse; no function created here could be reached under it.

-- Messages (Message.Get / Message.Update).
CREATE TABLE IF NOT EXISTS nornenia.messages (
    idmessage         bigserial     NOT NULL PRIMARY KEY,
    guid              varchar(128)  NOT NULL,
    title             varchar(1000),
    body              text,
    senderaddress     varchar(500),
    sendername        varchar(500),
    expirationdate    timestamp,
    firstdeliverydate timestamp,
    format            integer       NOT NULL DEFAULT 0,
    priority          integer       NOT NULL DEFAULT 2,
    reoccurrence      integer       NOT NULL DEFAULT 0,
    objectid          text
);

-- Object ids of a message, one ';'-joined list per message (Factory.Send, MessageObjectGateway).
CREATE TABLE IF NOT EXISTS nornenia.messageobjects (
    idmessage    bigint NOT NULL,
    objectidlist text
);
CREATE INDEX IF NOT EXISTS messageobjects_message ON nornenia.messageobjects (idmessage);

-- Recipients known to the notification service (User.ExistsByExternalId, User.UpdateDelivered).
CREATE TABLE IF NOT EXISTS nornenia.notificationuser (
    notificationuserid serial       NOT NULL PRIMARY KEY,
    usertextid         varchar(150) NOT NULL,
    username           varchar(256),
    email              varchar(254),
    recipienttype      integer      NOT NULL DEFAULT 0,
    externalid         integer      NOT NULL DEFAULT 0,
    deliveredmessages  integer      NOT NULL DEFAULT 0,
    errormessages      integer      NOT NULL DEFAULT 0
);
CREATE INDEX IF NOT EXISTS notificationuser_external ON nornenia.notificationuser (externalid);
