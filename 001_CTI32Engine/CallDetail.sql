-- The call-detail table: when CallDetailConnectionString is set, each line writes one row per
-- call into it from the line's call-detail fields. Times not reached in a call are NULL.
CREATE TABLE CallDetail (
    Port integer NOT NULL,
    CallNumber integer NOT NULL,
    Ani varchar(64),
    Dnis varchar(64),
    CallStart timestamp,
    CallEnd timestamp,
    OffHook timestamp,
    OnHook timestamp,
    DialedNumber varchar(64),
    CallProgress integer,
    MaxTime integer,
    OriginatingPhoneNumber varchar(64),
    DialStart timestamp,
    DialEnd timestamp,
    DialResult varchar(32),
    UserData varchar(255)
);
