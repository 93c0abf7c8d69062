-- Ixvavik.Notification: the tables of the notification queue.
-- Unquoted names, so the code's mixed- and upper-case SQL names reach these lower-case tables.
--
-- The stored procedures of Ixvavik.Notification.DataAccess (INSERT_MESSAGE, GET_INTERVALS, GET_DELIVERIES,
-- ...) are functions in 215_notification_procedures.sql: DataAccess names them <schema>. + package + .NAME,
-- the package is empty on every engine but Oracle, and the database layer reads "nornenia...NAME" as
-- nornenia.NAME.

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

-- Sending intervals (GET_INTERVALS, GET_SOURCE): week days and times of day as IntervalDB parses them
-- ("1-5", "08:00,17:00"). The immediate interval has the id -1 that Factory.GetInterval and Deliver expect
-- and no days or hours.
CREATE TABLE IF NOT EXISTS nornenia.notificationinterval (
    interval_id          integer      NOT NULL PRIMARY KEY,
    interval_name        varchar(255) NOT NULL UNIQUE,
    interval_description varchar(500),
    interval_days        varchar(50),
    interval_hours       varchar(255)
);
INSERT INTO nornenia.notificationinterval (interval_id, interval_name, interval_description)
    VALUES (-1, 'Immediately', 'Sent at the next run of the notification job') ON CONFLICT DO NOTHING;

-- Sources (GET_SOURCE): the name a caller queues a message under, and the interval its messages go out in.
-- "Nornenia.Archive" is the source of NorneniaWCF's NotificationTestSend.
CREATE TABLE IF NOT EXISTS nornenia.notificationsource (
    source_id          serial       NOT NULL PRIMARY KEY,
    source_name        varchar(255) NOT NULL UNIQUE,
    source_description varchar(500),
    priority           integer      NOT NULL DEFAULT 2,
    interval_id        integer      NOT NULL REFERENCES nornenia.notificationinterval (interval_id)
);
INSERT INTO nornenia.notificationsource (source_name, source_description, interval_id)
    VALUES ('Nornenia.Archive', 'Notifications of the archive', -1) ON CONFLICT DO NOTHING;

-- A message's source (INSERT_MESSAGE).
ALTER TABLE nornenia.messages ADD COLUMN IF NOT EXISTS source_id integer;

-- One delivery of a message to a notification user (INSERT_DELIVERY, GET_DELIVERIES, SET_STATUS_*):
-- status 'Sent' or 'Error' (Delivery.StatusSent/StatusError), the failed tries in retries.
CREATE TABLE IF NOT EXISTS nornenia.notificationdelivery (
    delivery_id        bigserial    NOT NULL PRIMARY KEY,
    idmessage          bigint       NOT NULL REFERENCES nornenia.messages (idmessage) ON DELETE CASCADE,
    notificationuserid integer      NOT NULL,
    next_delivery_date timestamp,
    last_delivery_date timestamp,
    status             varchar(50),
    status_message     varchar(500),
    retries            integer      NOT NULL DEFAULT 0
);
CREATE INDEX IF NOT EXISTS notificationdelivery_message ON nornenia.notificationdelivery (idmessage);

-- Files attached to a message (ADD_ATTACHMENT, GET_ATTACHMENTS).
CREATE TABLE IF NOT EXISTS nornenia.notificationattachment (
    attid      bigserial    NOT NULL PRIMARY KEY,
    idmessage  bigint       NOT NULL REFERENCES nornenia.messages (idmessage) ON DELETE CASCADE,
    filename   varchar(255),
    attachment bytea
);
CREATE INDEX IF NOT EXISTS notificationattachment_message ON nornenia.notificationattachment (idmessage);
