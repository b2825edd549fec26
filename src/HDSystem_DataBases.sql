CREATE TABLE HDSystem_DataBases (
    Number varchar(20) NOT NULL,
    DataBasesName varchar(128) NOT NULL,
    K3Erp varchar(128) NULL
);
