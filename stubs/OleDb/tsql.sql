-- Part of the OleDb / SqlClient stand-in: the T-SQL built-ins and catalogue views the program's SQL uses, taught to
-- PostgreSQL. Installed by the stand-in on its first connection to a database; safe to run again.
create extension if not exists citext with schema public;

create or replace function public.len(text) returns integer language sql immutable as $$ select length(rtrim($1)) $$;
create or replace function public.isnull(anycompatible, anycompatible) returns anycompatible language sql immutable as $$ select coalesce($1, $2) $$;
create or replace function public.getdate() returns timestamp language sql stable as $$ select localtimestamp(3) $$;
create or replace function public.charindex(text, text) returns integer language sql immutable as $$ select strpos($2, $1) $$;
create or replace function public.charindex(text, text, integer) returns integer language sql immutable as $$
  select case when strpos(substr($2, greatest($3, 1)), $1) = 0 then 0 else strpos(substr($2, greatest($3, 1)), $1) + greatest($3, 1) - 1 end $$;
-- patindex: % and _ as LIKE, [..] as a character class
create or replace function public.patindex(text, text) returns integer language sql immutable as $$
  select coalesce(regexp_instr($2,
    (case when left($1, 1) = '%' then '' else '^' end) ||
    replace(replace(regexp_replace(trim(both '%' from $1), '([.+*?^$(){}|\\])', '\\\1', 'g'), '%', '.*'), '_', '.') ||
    (case when right($1, 1) = '%' then '' else '$' end)), 0) $$;
-- substring of a varchar compares as SQL Server compares strings, trailing spaces ignored: the code part
-- substring(xm,1,patindex('% %',xm)) of 'A01  name' is 'A01 ', equal to 'A01'
create or replace function public.substring(varchar, integer, integer) returns bpchar language sql immutable as $$
  select substr($1, $2, $3)::bpchar $$;

do $$
begin
  -- + joins strings
  if not exists (select 1 from pg_operator where oprname = '+' and oprleft = 'text'::regtype and oprright = 'text'::regtype) then
    create operator public.+ (leftarg = text, rightarg = text, function = textcat);
  end if;
  -- SQL Server's own types
  if not exists (select 1 from pg_type where typname = 'datetime') then create domain public.datetime as timestamp; end if;
  if not exists (select 1 from pg_type where typname = 'image') then create domain public.image as bytea; end if;
  -- a string compared with or added to a number is read as that number, as SQL Server does
  if not exists (select 1 from pg_cast where castsource = 'varchar'::regtype and casttarget = 'integer'::regtype) then
    create cast (varchar as integer) with inout as implicit;
  end if;
  if not exists (select 1 from pg_cast where castsource = 'varchar'::regtype and casttarget = 'double precision'::regtype) then
    create cast (varchar as double precision) with inout as implicit;
  end if;
  if not exists (select 1 from pg_cast where castsource = 'varchar'::regtype and casttarget = 'numeric'::regtype) then
    create cast (varchar as numeric) with inout as implicit;
  end if;
end $$;

-- the catalogue as SQL Server shows it: this database's (schema's) tables, names matched without regard to case
create or replace view public.tsql_tables as
  select table_schema::citext as table_catalog, 'dbo'::citext as table_schema, table_name::citext as table_name,
         (case when table_type = 'VIEW' then 'VIEW' else 'BASE TABLE' end)::citext as table_type
  from information_schema.tables where table_schema = current_schema();
create or replace view public.tsql_sysdatabases as
  select nspname::citext as name from pg_namespace where nspname not like 'pg\_%' and nspname <> 'information_schema';
