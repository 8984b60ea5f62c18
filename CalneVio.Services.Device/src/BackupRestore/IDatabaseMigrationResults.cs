namespace CalneVio.Services.Device.BackupRestore
{
}
