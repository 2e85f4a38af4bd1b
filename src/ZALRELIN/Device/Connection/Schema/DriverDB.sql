-- The driver database: the tables and columns that USBDriverManager reads.
-- driver.device_pid holds the vendor id, PID the product id (empty for any), both as 4 hex digits.
create table driver (ID int PRIMARY KEY, device_pid ntext, PID ntext, use_os_version_flag int default 0, use_os_version int default 0, use_os_bits int default 3, Priority int default 0, DeviceResolveProcedure int default 0, LocalPath ntext, DriverSign int default 0, OSVersion int default 0, OSBits int default 3, CommonName ntext);
create table driver_setup_step (driver_id int, Priority int, CmdOrFileName ntext, CmdArguments ntext, ForceInstall int default 0);
create table driver_download_url (VID ntext, LocalPath ntext);
create table driver_device (IDDriverDeviceList int PRIMARY KEY, VID ntext, PID ntext, Priority int default 0, Model ntext, GenericSN ntext default '', Manufacturer ntext, device_display_name ntext, AndroidOSPlatform int default 0, large_icon ntext, OtherInfo ntext, Catetory ntext);
create table driver_product_data (FK_DevideID int, ProductName ntext, Category ntext);
create table vid_icon_mapping (VID ntext, Manufacturer ntext, large_icon ntext, OtherInfo ntext);
create table driver_version (version ntext);
