-- The hospital information system (HIS) interface database the costing jobs read through a linked server
-- ([server].db.dbo.T): the tables, with the columns their SQL uses, and no rows. Here the HIS database is a schema
-- of the same PostgreSQL database; run this file with that schema first on the search path.
create table InsIncomeInterFace_Doc (CountDate varchar(20), InnerOuterFlag varchar(10), MedItemFlag varchar(10), ztxx varchar(50), ProviceItemCode varchar(50), ItemCode varchar(50), checkdepCode varchar(50), docoprcode varchar(50), checkoprcode varchar(50), OutQuan numeric(18,4), Amount numeric(18,4));
create table InsIncomeInterFace_Tech (CountDate varchar(20), InnerOuterFlag varchar(10), MedItemFlag varchar(10), ztxx varchar(50), ProviceItemCode varchar(50), ItemCode varchar(50), checkdepCode varchar(50), docoprcode varchar(50), checkoprcode varchar(50), OutQuan numeric(18,4), Amount numeric(18,4));
create table InsIncomeInterFace_Nur (CountDate varchar(20), InnerOuterFlag varchar(10), MedItemFlag varchar(10), ztxx varchar(50), ProviceItemCode varchar(50), ItemCode varchar(50), checkdepCode varchar(50), docoprcode varchar(50), checkoprcode varchar(50), OutQuan numeric(18,4), Amount numeric(18,4));
create table InsIncomeInterFace_Med (CountDate varchar(20), InnerOuterFlag varchar(10), MedItemFlag varchar(10), ztxx varchar(50), ProviceItemCode varchar(50), ItemCode varchar(50), checkdepCode varchar(50), docoprcode varchar(50), checkoprcode varchar(50), OutQuan numeric(18,4), Amount numeric(18,4));
create table InsMedCountInterFace (CountDate varchar(20), InnerOuterFlag varchar(10), medicode varchar(50), ActualAmount numeric(18,4));
create table InsMatCountInterFace (CountDate varchar(20), InnerOuterFlag varchar(10), ProviceItemCode varchar(50), ActualAmount numeric(18,4));
create table his_srxm (code varchar(50), name varchar(200), flag varchar(10), sub_flag varchar(50), ProviceItemCode varchar(50));
create table his_icd (icdno varchar(50), mc varchar(200), sjbm varchar(50));
create table his_brzdxx (bahm varchar(50), zyzd varchar(200), brxz varchar(50), cyrq varchar(20), ztxx varchar(50));
create table his_brffxx (bahm varchar(50), srxm_code varchar(50), srxm_xc numeric(18,4), srxm_je numeric(18,4), flag varchar(10), brffdate varchar(6), ztxx varchar(50));
