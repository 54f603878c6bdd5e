#!/usr/bin/env bash
# Starts the Artisan installer on this Linux machine the way a user would, with the stand-ins of stubs/:
# the back-end API, the IIS configuration and the SQL Server provider (see README.md).
set -e
here=$(cd "$(dirname "$0")" && pwd)
top=$(dirname "$here")
work=${ARTISAN_WORK:-$HOME/ArtisanInstaller/Work}
mkdir -p "$work"

# --- build (when needed) ---
exe="$top/src/bin/Debug/net48/Setup.exe"
if [ ! -f "$exe" ] || [ -n "$(find "$top/src" -path "$top/src/obj" -prune -o -path "$top/src/bin" -prune -o \
		\( -name '*.cs' -o -name '*.resx' -o -name '*.csproj' \) -newer "$exe" -print -quit)" ]; then
	dotnet build "$top/src/Setup.csproj"
fi

# --- back-end stand-in ---
api="$here/InstallerApi/bin/Debug/net48/InstallerApi.exe"
if [ ! -f "$api" ] || [ -n "$(find "$here/InstallerApi" "$top/src/RALRITIA.InstallerApi.Domain" -maxdepth 1 \
		\( -name '*.cs' -o -name '*.csproj' \) -newer "$api" -print -quit)" ]; then
	dotnet build "$here/InstallerApi/InstallerApi.csproj"
fi
apiport=${ARTISAN_API_PORT:-5790}
mono "$api" "$apiport" "$here/InstallerApi/data" > "$work/InstallerApi.log" 2>&1 &
apipid=$!
trap 'kill $apipid 2>/dev/null' EXIT
until grep -q listening "$work/InstallerApi.log"; do kill -0 $apipid; sleep 0.2; done
csharp -e 'Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Artisan\Installer", "ApiUrl", "http://127.0.0.1:'"$apiport"'");'

# --- IIS stand-in and Windows facts ---
iisconfig="$work/Windows/System32/inetsrv/config"
mkdir -p "$iisconfig" "$work/inetpub/wwwroot"
[ -f "$iisconfig/applicationHost.config" ] || cp "$here/applicationHost.config" "$iisconfig/"
export windir="$work/Windows" SystemDrive="$work"
csharp -e 'var m = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\";
foreach (var c in new[] { "ASPNET", "ASPNET45", "CGI" }) Microsoft.Win32.Registry.SetValue(m + @"InetStp\Components", c, 1);
Microsoft.Win32.Registry.SetValue(m + @"NET Framework Setup\NDP\v3.0\Setup\Windows Communication Foundation", "HTTPActivation", 1);
Microsoft.Win32.Registry.SetValue(m + @"NET Framework Setup\NDP\v4.0\Setup\Windows Communication Foundation", "HTTPActivation", 1);
Microsoft.Win32.Registry.SetValue(m + @"NET Framework Setup\NDP\v4\Full", "Release", 528040);'

# --- SQL Server stand-in ---
standin="$here/SqlServerStandIn/bin/Debug/net48/SqlServerStandIn.dll"
if [ ! -f "$standin" ] || [ -n "$(find "$here/SqlServerStandIn" -maxdepth 1 \( -name '*.cs' -o -name '*.csproj' \) -newer "$standin" -print -quit)" ]; then
	dotnet build "$here/SqlServerStandIn/SqlServerStandIn.csproj"
fi
cp "$standin" "$(dirname "$exe")/"
config="$exe.config"
provider='<system.data><DbProviderFactories><add name="SQL Server stand-in" invariant="Artisan.SqlServerStandIn" description="Stands in for SQL Server (stubs/SqlServerStandIn)" type="Artisan.SqlServerStandIn.StandInFactory, SqlServerStandIn" /></DbProviderFactories></system.data>'
if [ ! -f "$config" ]; then
	printf '<?xml version="1.0" encoding="utf-8"?>\n<configuration>\n  %s\n</configuration>\n' "$provider" > "$config"
elif ! grep -q 'Artisan.SqlServerStandIn' "$config"; then
	sed -i "s#</configuration>#  $provider\n</configuration>#" "$config"
fi
export SQLSTANDIN_LOG="$work/SqlServerStandIn.log"
csharp -e 'Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Artisan\Installer", "DbFactory", "Artisan.SqlServerStandIn");
Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Microsoft SQL Server", "InstalledInstances", new[] { "MSSQLSERVER", "SQLEXPRESS" });
Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\{5A23DE84-1D7B-4A16-8DED-B29C09CB648D}", "", "MSOLEDBSQL");
Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ODBC\ODBCINST.INI\ODBC Drivers", "ODBC Driver 17 for SQL Server", "Installed");
Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ODBC\ODBCINST.INI\ODBC Driver 17 for SQL Server", "Driver", @"C:\Windows\system32\msodbcsql17.dll");
Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\ODBC\ODBCINST.INI\ODBC Drivers", "ODBC Driver 17 for SQL Server", "Installed");
Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\ODBC\ODBCINST.INI\ODBC Driver 17 for SQL Server", "Driver", @"C:\Windows\SysWOW64\msodbcsql17.dll");'

# --- run ---
if [ -n "$DISPLAY" ]; then
	MONO_IOMAP=all mono "$exe"
else
	MONO_IOMAP=all xvfb-run -a mono "$exe"
fi
