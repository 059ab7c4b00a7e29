-- The finance ledger database ac990zw that 凭证转账 (Global.CJZZAc990) posts vouchers to: its voucher header table
-- {code}_pzgl_m and detail table {code}_pzgl_d, tables only, for the ledger account set zt001 (the code part of the
-- period's _RWXX row 账套名称, e.g. 'zt001  医院账套'; another account set takes the same two tables under its code).
-- Here the ledger is the schema ac990zw of the PostgreSQL database; create it and run this file in it:
--   psql -c 'create schema ac990zw' && PGOPTIONS=--search_path=ac990zw psql -f stubs/Ledger/ac990zw.sql
-- Columns are those the INSERTs give: the header's by name; the detail's by position (named after the values the
-- code writes into them, colN where it writes a constant).
create table zt001_pzgl_m (
  pzlx varchar(10), pzh int, pzrq varchar(10), kjn int, kjy int, yspzzs int, pzzt int,
  zzr varchar(50), shr varchar(50), zgr varchar(50), dzr varchar(50), pzbz int);
create table zt001_pzgl_d (
  pzlx varchar(10), pzh int, kmdm varchar(100), ywms varchar(100), kmmc varchar(100), kjfl int, bzcount int, fx int,
  col9 float, col10 float, jdje float, col12 float, col13 float, col14 varchar(50), col15 varchar(50), col16 varchar(50),
  kjn int, kjy int);
