# Stand-in for the repack's AutoRestart-QuadeVel.ps1 (the real one watches the repack's game
# servers and starts them again when they crashed); not the real one. Every 5 seconds it starts
# server\bnetserver.exe and server\worldserver.exe again where one is not running (through mono
# where the system can't run them itself), with the console input kept open as the servers need,
# and writes what it does to logs\autorestart.log. A run copies it to <root>\repack\; the
# launcher's Auto-restart button starts it with PowerShell (ServerOps.StartAutoRestart).
$root = Split-Path -Parent $PSScriptRoot
$server = Join-Path $root 'server'
$log = Join-Path $root 'logs/autorestart.log'
New-Item -ItemType Directory -Force (Split-Path $log) | Out-Null
function Say($text) { Add-Content $log ((Get-Date -Format s) + ' ' + $text) }
function Running($name) {
    if ($IsWindows -ne $false) { return [bool](Get-Process -Name $name -ErrorAction SilentlyContinue) }
    return [bool](Get-Process -ErrorAction SilentlyContinue | Where-Object { $_.CommandLine -match "$name\.exe" })
}
Say 'watching the server'
$kept = @()
while ($true) {
    foreach ($name in 'bnetserver', 'worldserver') {
        $exe = Join-Path $server "$name.exe"
        if (-not (Test-Path $exe) -or (Running $name)) { continue }
        $si = New-Object System.Diagnostics.ProcessStartInfo
        if ($IsWindows -ne $false) { $si.FileName = $exe } else { $si.FileName = 'mono'; $si.Arguments = "`"$exe`"" }
        $si.WorkingDirectory = $server
        $si.UseShellExecute = $false
        $si.RedirectStandardInput = $true
        $kept += [System.Diagnostics.Process]::Start($si)
        Say "$name was not running: started again"
    }
    Start-Sleep -Seconds 5
}
