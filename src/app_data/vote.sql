-- Database of the site: its tables, and the account admin / 123456 in role administrators.
-- Batches are split by GO; each table is made only when it is missing.
if(not exists(select * from sysobjects where type='U' and name='users_users'))
create table users_users (
  uid int identity(1,1) primary key, username nvarchar(50) not null, password nvarchar(100), displayname nvarchar(50) default '', staffcode nvarchar(50) default '',
  tel nvarchar(50) default '', fax nvarchar(50) default '', email nvarchar(100) default '', mobile nvarchar(50) default '', title nvarchar(50) default '',
  department nvarchar(100) default '', sex nvarchar(10) default '', company nvarchar(100) default '', intro ntext default '', office nvarchar(100) default '',
  city nvarchar(50) default '', avtor nvarchar(200) default '', pinyin nvarchar(50) default '', issec int default 0, ismgr int default 0, isstaff int default 1
)
GO
if(not exists(select * from sysobjects where type='U' and name='users_dept'))
create table users_dept (
  id int identity(1,1) primary key, catname nvarchar(100) default '', parentid int default 0, orderid int default 0
)
GO
if(not exists(select * from sysobjects where type='U' and name='users_roles'))
create table users_roles (
  id int identity(1,1) primary key, rolename nvarchar(50) not null
)
GO
if(not exists(select * from sysobjects where type='U' and name='users_usersinroles'))
create table users_usersinroles (
  id int identity(1,1) primary key, uid int not null, rolename nvarchar(50) not null
)
GO
if(not exists(select * from sysobjects where type='U' and name='vote_category'))
create table vote_category (
  id int identity(1,1) primary key, name nvarchar(100) default '', orderid int default 0
)
GO
if(not exists(select * from sysobjects where type='U' and name='vote_subject'))
create table vote_subject (
  id int identity(1,1) primary key, votename nvarchar(200) default '', catid int default 0, starttime datetime, endtime datetime, voteby nvarchar(50) default 'cookie',
  commset nvarchar(200) default '', counts int default 0, law ntext default '', maxperperson int default 0, theme int default 0, iscurrent int default 0
)
GO
if(not exists(select * from sysobjects where type='U' and name='vote_candidate'))
create table vote_candidate (
  id int identity(1,1) primary key, sid int default 0, username nvarchar(100) default '', staffcode nvarchar(50) default '', dept nvarchar(100) default '',
  intro ntext default '', image_small nvarchar(200) default '', image_big nvarchar(200) default '', orderid int default 0, polling int default 0
)
GO
if(not exists(select * from sysobjects where type='U' and name='vote_votingdetail'))
create table vote_votingdetail (
  id int identity(1,1) primary key, sid int default 0, candidateid int default 0, candidatename nvarchar(100) default '', votekey nvarchar(100) default '',
  voteip nvarchar(50) default '', votedate datetime, username nvarchar(50) default '', staffcode nvarchar(50) default '', dept nvarchar(100) default '', province nvarchar(100) default ''
)
GO
if(not exists(select * from sysobjects where type='U' and name='vote_users'))
create table vote_users (
  id int identity(1,1) primary key, username nvarchar(50) default '', staffcode nvarchar(50) default '', dept nvarchar(100) default '', pwd nvarchar(50) default ''
)
GO
if(not exists(select * from sysobjects where type='U' and name='vote_subjects_users'))
create table vote_subjects_users (
  id int identity(1,1) primary key, uid int not null, sid int not null
)
GO
if(not exists(select * from sysobjects where type='U' and name='vote_ip_block'))
create table vote_ip_block (
  id int identity(1,1) primary key, ip nvarchar(50) not null
)
GO
if(not exists(select * from sysobjects where type='U' and name='leave_data'))
create table leave_data (
  id int identity(1,1) primary key, username nvarchar(50) default '', staffcode nvarchar(50) default '', annualhours int default 0, sickhours int default 0, year int default 0
)
GO
declare @uid int
if(not exists(select * from users_users where username='admin'))
begin
  insert into users_users(username,password,displayname) values('admin','CE-0B-FD-15-05-9B-68-D6-76-88-88-4D-7A-3D-3E-8C','admin')
end
select @uid=uid from users_users where username='admin'
if(not exists(select * from users_roles where rolename='administrators'))
begin
  insert into users_roles(rolename) values('administrators')
end
if(not exists(select * from users_usersinroles where uid=@uid and rolename='administrators'))
begin
  insert into users_usersinroles(uid,rolename) values(@uid,'administrators')
end
GO
