# Memory game-load test: the quick test, heavier and in shuffled order, as a game uses its heap.
param([int]$Megabytes = 512, [int]$Passes = 3)
& (Join-Path $PSScriptRoot 'Invoke-MemoryQuickTestJson.ps1') -Megabytes $Megabytes -Passes $Passes -RandomOrder
exit $LASTEXITCODE
