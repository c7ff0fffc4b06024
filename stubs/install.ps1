# Stand-in for the repack's install.ps1 (the real one installs the database and the game server
# and reads the maps from the game client). This one does only what the launcher sees of a
# finished install: the client's build accepted by the login server (server\bnetserver.conf,
# Realm.AlsoAcceptBuilds) and secrets\first-login.txt. A run copies it to <root>\repack\install.ps1;
# the setup wizard (SetupForm) runs it through ServerOps.Run, that is powershell.exe.
$ErrorActionPreference = 'Stop'
$root = Split-Path -Parent $PSScriptRoot
$client = (Get-Content (Join-Path $root 'config/client.txt') -TotalCount 1).Trim()
Write-Output "Game client: $client"
$info = Get-Content (Join-Path $client '.build.info')
$col = [array]::IndexOf(($info[0].Split('|') | ForEach-Object { $_.Split('!')[0] }), 'Version')
$build = $info[1].Split('|')[$col].Trim().Split('.')[-1]
$conf = Join-Path $root 'server/bnetserver.conf'
New-Item -ItemType Directory -Force (Split-Path $conf), (Join-Path $root 'secrets') | Out-Null
$lines = @(if (Test-Path $conf) { Get-Content $conf | Where-Object { $_ -notmatch '^\s*Realm\.AlsoAcceptBuilds\s*=' } })
Set-Content $conf ($lines + "Realm.AlsoAcceptBuilds = `"$build`"")
Write-Output "The login server accepts build $build."
Set-Content (Join-Path $root 'secrets/first-login.txt') 'Account: admin'
Write-Output 'Install finished.'
