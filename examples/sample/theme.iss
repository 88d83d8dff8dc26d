; A small Today-screen theme: the picture and a few colours.
[Setup]
AppName=Night
Author=NorvaVia
DefaultDirName={pf}\Night

[Files]
Source: "files\tdywater.gif"; DestDir: "{win}"

[Registry]
Root: HKLM; Subkey: "Software\Microsoft\Color"; ValueType: binary; ValueName: 4; ValueData: "FFFFFF00"
Root: HKLM; Subkey: "Software\Microsoft\Color"; ValueType: binary; ValueName: 5; ValueData: "10208000"
Root: HKLM; Subkey: "Software\Microsoft\Color"; ValueType: binary; ValueName: 7; ValueData: "C0C0FF00"
Root: HKLM; Subkey: "Software\Microsoft\Color"; ValueType: binary; ValueName: 8; ValueData: "8020A000"
Root: HKLM; Subkey: "Software\Microsoft\Color"; ValueType: binary; ValueName: 9; ValueData: "FFFFFF00"
Root: HKLM; Subkey: "Software\Microsoft\Color"; ValueType: binary; ValueName: 6; ValueData: "6080C000"
