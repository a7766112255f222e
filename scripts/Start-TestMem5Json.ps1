# Starts TestMem5 (a third-party memory tester that the shop puts in tools/TestMem5) without waiting for it.
$ErrorActionPreference = 'Stop'
$root = Split-Path $PSScriptRoot -Parent
$exe = [IO.Path]::Combine($root, 'tools', 'TestMem5', 'TM5.exe')
try {
    if (-not [IO.File]::Exists($exe)) { throw 'TestMem5를 찾을 수 없습니다: ' + $exe }
    $process = Start-Process -FilePath $exe -WorkingDirectory (Split-Path $exe) -PassThru
    [ordered]@{ started = $true; path = $exe; processId = $process.Id } | ConvertTo-Json -Compress
    exit 0
} catch {
    [Console]::Error.WriteLine($_.Exception.Message)
    exit 1
}
