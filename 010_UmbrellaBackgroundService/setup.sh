#!/bin/sh
# Setup step for the service under Mono: leaves what the Windows installer would leave.
#   010_UmbrellaBackgroundService/setup.sh <bin folder> [data folder]
# - registry (Mono keeps HKLM under /etc/mono/registry): the product key AppInfo reads,
#   HKLM\SOFTWARE[\WOW6432Node]\Fabrikam\BraleNix Professional 4, with "Installation Folder",
#   "Data Folder" and the customer's "Customer Registry Uuid" (kept when already set);
# - the data folder with its user\ and user\database\ folders. setting.ini is written by the
#   service itself from the code's defaults at its first start (ServiceSettingManager.SetSettingData
#   when user\setting.ini is not found).
set -e
BIN=$(cd "${1:?usage: setup.sh <bin folder> [data folder]}" && pwd)
DATA=${2:-/var/lib/BraleNix}
mkdir -p "$DATA/user/database"
export MONO_IOMAP=all
csharp <<EOF
using Microsoft.Win32;
var path = Environment.Is64BitOperatingSystem ? @"SOFTWARE\WOW6432Node\Fabrikam\BraleNix Professional 4" : @"SOFTWARE\Fabrikam\BraleNix Professional 4";
var key = Registry.LocalMachine.CreateSubKey(path);
key.SetValue("Installation Folder", "$BIN");
key.SetValue("Data Folder", "$DATA");
if (string.IsNullOrEmpty(key.GetValue("Customer Registry Uuid") as string)) key.SetValue("Customer Registry Uuid", Guid.NewGuid().ToString());
key.Close();
print(path);
EOF
