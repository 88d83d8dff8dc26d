; A small install script: two files, a shortcut and a few registry values.
[Setup]
AppName=Demo
Author=NorvaVia
Description=A small demo
DefaultDirName={pf}\Demo
TargetPlatform=StrongArm

[Files]
Source: "files\demo.exe"; DestDir: "{app}"
Source: "files\readme.txt"; DestDir: "{app}\doc"; Flags: nooverwrite

[Icons]
Name: "{startmenu}\Demo"; Filename: "{app}\demo.exe"

[Registry]
Root: HKCU; Subkey: "Software\NorvaVia\Demo"; ValueType: string; ValueName: Path; ValueData: "{app}"
Root: HKCU; Subkey: "Software\NorvaVia\Demo"; ValueType: dword; ValueName: Runs; ValueData: "0"
