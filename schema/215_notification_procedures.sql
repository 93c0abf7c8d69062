-- Stored procedures of the notifications (Ixvavik.Notification.DataAccess) that queueing
-- (Factory.Send) and the notification job (NotificationJob: Factory.CleanUp, GetIntervals, Deliver) call,
-- as PostgreSQL functions over the tables of 210_notification.sql.
-- DataAccess names them "nornenia...NAME", which the database layer reads as nornenia.NAME; Npgsql 4.1 calls
--   SELECT * FROM nornenia.INSERT_MESSAGE("pGuid" := $1, ...)
-- so the arguments carry DataAccess's parameter names, with their case and in double quotes, and output
-- parameters are OUT parameters read back from the result row. Where a name says little of the value it
-- carries, the comment says what the caller puts in it. Safe to load again.

-- GET_SOURCE (Factory.GetSource): the source named pType with its interval; no row when the source is unknown
-- or has no interval.
CREATE OR REPLACE FUNCTION nornenia.get_source("pType" text)
RETURNS TABLE (source_id integer, source_name varchar, source_description varchar, priority integer,
    interval_id integer, interval_name varchar, interval_description varchar, interval_days varchar, interval_hours varchar)
LANGUAGE sql STABLE AS $$
    SELECT s.source_id, s.source_name, s.source_description, s.priority,
           i.interval_id, i.interval_name, i.interval_description, i.interval_days, i.interval_hours
      FROM nornenia.notificationsource s JOIN nornenia.notificationinterval i ON i.interval_id = s.interval_id
     WHERE s.source_name = "pType";
$$;

-- INSERT_MESSAGE (Factory.Send, MessageGateway): pDueTime is the first delivery date, pStatusChangedTime the
-- expiration date (NULL: none), pStatus the format, pRetryCount the priority, pServerId the reoccurrence,
-- pExceptionLog the sender's address, pLastStatePath the sender's name, pType the source id. Returns the new
-- message id (pId).
CREATE OR REPLACE FUNCTION nornenia.insert_message("pGuid" text, "pSubject" text, "pContent" text,
    "pDueTime" timestamp, "pStatusChangedTime" timestamp, "pStatus" integer, "pRetryCount" integer,
    "pServerId" integer, "pExceptionLog" text, "pLastStatePath" text, "pType" integer, OUT "pId" bigint)
LANGUAGE sql AS $$
    INSERT INTO nornenia.messages (guid, title, body, firstdeliverydate, expirationdate, format, priority,
        reoccurrence, senderaddress, sendername, source_id)
    VALUES ("pGuid", "pSubject", "pContent", "pDueTime", "pStatusChangedTime", COALESCE("pStatus", 0),
        COALESCE("pRetryCount", 2), COALESCE("pServerId", 0), "pExceptionLog", "pLastStatePath", "pType")
    RETURNING idmessage;
$$;

-- ADD_ATTACHMENT (Factory.Send): one file of message pId.
CREATE OR REPLACE FUNCTION nornenia.add_attachment("pId" bigint, "pFileName" text, "pFile2" bytea, OUT "pInsertedId" bigint)
LANGUAGE sql AS $$
    INSERT INTO nornenia.notificationattachment (idmessage, filename, attachment)
    VALUES ("pId", "pFileName", "pFile2") RETURNING attid;
$$;

-- GET_USER (User.Get): the notification user of a text id and recipient type, in the columns User.Get reads.
CREATE OR REPLACE FUNCTION nornenia.get_user("UserTextID" text, "RecipientType" smallint)
RETURNS TABLE ("@NotificationUserId" integer, "@UserTextID" varchar, "@UserName" varchar, deliveredmessages integer,
    errormessages integer, "@Email" varchar, "@ExternalId" integer)
LANGUAGE sql STABLE AS $$
    SELECT notificationuserid, usertextid, username, deliveredmessages, errormessages, email, externalid
      FROM nornenia.notificationuser
     WHERE usertextid = "UserTextID" AND recipienttype = COALESCE("RecipientType", 0);
$$;

-- CREATE_USER (User.Create): returns the new user's id.
CREATE OR REPLACE FUNCTION nornenia.create_user("UserTextID" text, "UserName" text, "Email" text,
    "RecipientType" smallint, "ExternalId" integer, OUT "NotificationUserId" integer)
LANGUAGE sql AS $$
    INSERT INTO nornenia.notificationuser (usertextid, username, email, recipienttype, externalid)
    VALUES ("UserTextID", "UserName", "Email", COALESCE("RecipientType", 0), COALESCE("ExternalId", 0))
    RETURNING notificationuserid;
$$;

-- UPDATE_USER (User.Update).
CREATE OR REPLACE FUNCTION nornenia.update_user("NotificationUserId" integer, "UserName" text, "Email" text, "RecipientType" smallint)
RETURNS void LANGUAGE sql AS $$
    UPDATE nornenia.notificationuser
       SET username = "UserName", email = "Email", recipienttype = COALESCE("RecipientType", 0)
     WHERE notificationuserid = "NotificationUserId";
$$;

-- INSERT_DELIVERY (Factory.Send, MessageDelivery): message pId to notification user pNotificationSourceId,
-- due at pExpireDate (the message's delivery date). Returns the delivery id.
CREATE OR REPLACE FUNCTION nornenia.insert_delivery("pId" bigint, "pExpireDate" timestamp,
    "pNotificationSourceId" integer, OUT "pDeliveryId" bigint)
LANGUAGE sql AS $$
    INSERT INTO nornenia.notificationdelivery (idmessage, notificationuserid, next_delivery_date)
    VALUES ("pId", "pNotificationSourceId", "pExpireDate") RETURNING delivery_id;
$$;

-- CLEAN_UP (Factory.CleanUp): removes the deliveries tried more than p_Retries times and the messages left
-- without deliveries; returns the number of deliveries removed (p_Rows).
CREATE OR REPLACE FUNCTION nornenia.clean_up("p_Retries" integer, OUT "p_Rows" bigint)
LANGUAGE plpgsql AS $$
DECLARE
    ids bigint[];
BEGIN
    WITH gone AS (DELETE FROM nornenia.notificationdelivery WHERE retries > "p_Retries" RETURNING idmessage)
    SELECT count(*), array_agg(DISTINCT idmessage) INTO "p_Rows", ids FROM gone;
    DELETE FROM nornenia.messages m WHERE m.idmessage = ANY (ids)
       AND NOT EXISTS (SELECT 1 FROM nornenia.notificationdelivery d WHERE d.idmessage = m.idmessage);
    DELETE FROM nornenia.messageobjects o WHERE o.idmessage = ANY (ids)
       AND NOT EXISTS (SELECT 1 FROM nornenia.messages m WHERE m.idmessage = o.idmessage);
END;
$$;

-- GET_INTERVALS (Factory.GetIntervals).
CREATE OR REPLACE FUNCTION nornenia.get_intervals()
RETURNS TABLE (interval_id integer, interval_name varchar, interval_description varchar, interval_days varchar, interval_hours varchar)
LANGUAGE sql STABLE AS $$
    SELECT interval_id, interval_name, interval_description, interval_days, interval_hours
      FROM nornenia.notificationinterval ORDER BY interval_id;
$$;

-- GET_DELIVERIES (Delivery.GetDeliveries, read by Delivery.ReadDeliveries): the due deliveries of interval
-- pStatus that were tried at most pRetVal (the Retries setting) times: not yet sent, or sent but reoccurring
-- (SET_STATUS_SENT moved their date on), and not expired. ReadDeliveries takes the source from OBJECT_ID,
-- INTERVAL_NAME and INTERVAL_ASSEMBLY, and the interval's days and hours from CRON and LAST_SEND.
CREATE OR REPLACE FUNCTION nornenia.get_deliveries("pStatus" integer, "pRetVal" integer)
RETURNS TABLE (id bigint, last_delivery_date timestamp, status varchar, status_message varchar, next_delivery_date timestamp,
    retries integer, id_message bigint, text_title varchar, text_body text, email_from varchar, email_from_name varchar,
    date_expiration timestamp, date_firstsend timestamp, format integer, guid varchar, priority integer, reoccurrence integer,
    has_attachments boolean, object_ids text, object_id integer, interval_name varchar, interval_assembly varchar,
    interval_id integer, source_interval_name varchar, source_interval_assembly varchar, cron varchar, last_send varchar,
    id_user integer, messages_delivered integer, messages_erroneous integer, name varchar, id_text varchar, email varchar,
    type integer, id_external integer)
LANGUAGE sql STABLE AS $$
    SELECT d.delivery_id, d.last_delivery_date, d.status, d.status_message, d.next_delivery_date, d.retries,
           m.idmessage, m.title, m.body, m.senderaddress, m.sendername, m.expirationdate, m.firstdeliverydate,
           m.format, m.guid, m.priority, m.reoccurrence,
           EXISTS (SELECT 1 FROM nornenia.notificationattachment a WHERE a.idmessage = m.idmessage),
           (SELECT o.objectidlist FROM nornenia.messageobjects o WHERE o.idmessage = m.idmessage LIMIT 1),
           s.source_id, s.source_name, s.source_description,
           i.interval_id, i.interval_name, i.interval_description, i.interval_days, i.interval_hours,
           u.notificationuserid, u.deliveredmessages, u.errormessages, u.username, u.usertextid, u.email,
           u.recipienttype, u.externalid
      FROM nornenia.notificationdelivery d
      JOIN nornenia.messages m ON m.idmessage = d.idmessage
      JOIN nornenia.notificationsource s ON s.source_id = m.source_id
      JOIN nornenia.notificationinterval i ON i.interval_id = s.interval_id
      JOIN nornenia.notificationuser u ON u.notificationuserid = d.notificationuserid
     WHERE i.interval_id = "pStatus" AND d.retries <= "pRetVal" AND d.next_delivery_date <= LOCALTIMESTAMP
       AND (m.expirationdate IS NULL OR m.expirationdate > LOCALTIMESTAMP)
       AND (d.status IS DISTINCT FROM 'Sent' OR m.reoccurrence <> 0)
     ORDER BY d.delivery_id;
$$;

-- GET_ATTACHMENTS (MailSender.Send): the files of message pId.
CREATE OR REPLACE FUNCTION nornenia.get_attachments("pId" bigint)
RETURNS TABLE (attid bigint, filename varchar, attachment bytea)
LANGUAGE sql STABLE AS $$
    SELECT attid, filename, attachment FROM nornenia.notificationattachment WHERE idmessage = "pId" ORDER BY attid;
$$;

-- SET_STATUS_SENT (Delivery.SetStatusSent): pServerId is the status ('Sent'), pExpireDate the next delivery
-- date, pStatusChangedTime the time of delivery. Earlier errors are cleared.
CREATE OR REPLACE FUNCTION nornenia.set_status_sent("pDeliveryId" bigint, "pServerId" text, "pExpireDate" timestamp,
    "pStatusChangedTime" timestamp)
RETURNS void LANGUAGE sql AS $$
    UPDATE nornenia.notificationdelivery
       SET status = "pServerId", next_delivery_date = "pExpireDate", last_delivery_date = "pStatusChangedTime",
           status_message = NULL, retries = 0
     WHERE delivery_id = "pDeliveryId";
$$;

-- SET_STATUS_ERROR (Delivery.SetStatusError): pServerId is the status ('Error'), pErrorLog the error text;
-- counts the failed try.
CREATE OR REPLACE FUNCTION nornenia.set_status_error("pDeliveryId" bigint, "pServerId" text, "pErrorLog" text)
RETURNS void LANGUAGE sql AS $$
    UPDATE nornenia.notificationdelivery
       SET status = "pServerId", status_message = "pErrorLog", retries = retries + 1, last_delivery_date = LOCALTIMESTAMP
     WHERE delivery_id = "pDeliveryId";
$$;
