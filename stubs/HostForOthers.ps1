# Stand-in for the repack's HostForOthers.ps1 (the real one also opens the game ports in Windows
# Firewall, asks the internet for the public address and restarts a running server unless
# -NoRestart). This one does what the launcher reads back: -On sets the login server
# (server\bnetserver.conf) to listen on all addresses and records the address friends use in
# config\friends.txt; -Off takes both back. It prints the HOST_* lines HostForm reads. With no
# internet here, -Address auto is this PC's address on its default route (127.0.0.1 without one).
# A run copies it to <root>\repack\HostForOthers.ps1; HostForm runs it through ServerOps.Run, that
# is powershell.exe.
param([switch]$On, [switch]$Off, [string]$Address = 'auto', [string]$Vpn = '', [switch]$NoRestart)
$ErrorActionPreference = 'Stop'
$root = Split-Path -Parent $PSScriptRoot
$conf = Join-Path $root 'server/bnetserver.conf'
$state = Join-Path $root 'config/friends.txt'
if ($On -eq $Off) { Write-Output 'Give -On or -Off.'; exit 2 }
if (-not (Test-Path $conf)) { Write-Output "The login server's $conf is missing."; exit 1 }
$bind = if ($On) { '0.0.0.0' } else { '127.0.0.1' }
Set-Content $conf (@(Get-Content $conf | Where-Object { $_ -notmatch '^\s*BindIP\s*=' }) + "BindIP = `"$bind`"")
Write-Output "The login server listens on $bind."
if ($Off) {
    Remove-Item -Force -ErrorAction SilentlyContinue $state
    Write-Output 'HOST_STATE=off'
    Write-Output 'HOST_PROBLEMS='
    exit 0
}
$lan = [System.Net.NetworkInformation.NetworkInterface]::GetAllNetworkInterfaces() |
    Where-Object { $_.OperationalStatus -eq 'Up' -and ($_.GetIPProperties().GatewayAddresses | Where-Object { $_.Address.AddressFamily -eq 'InterNetwork' }) } |
    ForEach-Object { $_.GetIPProperties().UnicastAddresses } | Where-Object { $_.Address.AddressFamily -eq 'InterNetwork' } |
    Select-Object -First 1 | ForEach-Object { $_.Address.ToString() }
if (-not $lan) { $lan = '127.0.0.1' }
New-Item -ItemType Directory -Force (Split-Path $state) | Out-Null
Set-Content $state (@("address=$Address") + @(if ($Vpn) { "vpn=$Vpn" }))
Write-Output 'HOST_STATE=on'
Write-Output "HOST_PUBLIC=$(if ($Address -eq 'auto') { $lan } else { $Address })"
Write-Output "HOST_LAN=$lan"
