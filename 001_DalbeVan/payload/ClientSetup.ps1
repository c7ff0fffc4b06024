# ClientSetup.ps1: configures this PC for the Forever client whose root folder holds this script
# (the folder with _classic_beta_). Run as administrator, through ClientSetup.cmd.
# -Server: the server's address; by default the server runs on this PC.
param([string]$Server = '127.0.0.1')
$ErrorActionPreference = 'Stop'
$portal = 'trinity.actual.battle.net'

# 1. hosts: the portal points at this PC.
$hosts = Join-Path $env:SystemRoot 'System32\drivers\etc\hosts'
$lines = @([IO.File]::ReadAllLines($hosts) | Where-Object { $_ -notmatch [regex]::Escape($portal) })
[IO.File]::WriteAllLines($hosts, [string[]]($lines + "127.0.0.1 $portal"))
Write-Host "hosts：$portal → 127.0.0.1"

# 2. The root certificate: this PC trusts it.
Import-Certificate -FilePath (Join-Path $PSScriptRoot 'forever_root_ca.crt') -CertStoreLocation Cert:\LocalMachine\Root | Out-Null
Write-Host "根证书：forever_root_ca.crt 已导入受信任的根证书颁发机构"

# 3. portproxy: the game ports on this PC lead to the server; none when the server is this PC.
foreach ($port in 1119, 8081, 8085) {
    netsh interface portproxy delete v4tov4 listenaddress=127.0.0.1 listenport=$port | Out-Null
    if ($Server -ne '127.0.0.1') {
        netsh interface portproxy add v4tov4 listenaddress=127.0.0.1 listenport=$port connectaddress=$Server connectport=$port | Out-Null
    }
}
Write-Host "portproxy：1119/8081/8085 → $Server"

# 4. Config.wtf: the client logs in through the portal.
$wtf = Join-Path $PSScriptRoot '_classic_beta_\WTF\Config.wtf'
New-Item -ItemType Directory -Force -Path (Split-Path $wtf) | Out-Null
$lines = @()
if (Test-Path $wtf) { $lines = @([IO.File]::ReadAllLines($wtf) | Where-Object { $_ -notmatch '^SET portal ' }) }
[IO.File]::WriteAllLines($wtf, [string[]]($lines + "SET portal `"$portal`""))
Write-Host "Config.wtf：SET portal `"$portal`""
Write-Host "配置完成。"
