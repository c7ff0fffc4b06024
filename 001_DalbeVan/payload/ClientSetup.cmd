@echo off
rem Runs ClientSetup.ps1 from this client root; run it as administrator (DalbeVan does).
rem Arguments go on to the script, e.g.  ClientSetup.cmd -Server 192.168.1.20
cd /d "%~dp0"
powershell.exe -NoProfile -ExecutionPolicy Bypass -File "%~dp0ClientSetup.ps1" %*
pause
