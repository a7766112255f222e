# Long stress: the temperature maxima before and after a long CPU stress.
param([int]$Seconds = 300)
$ErrorActionPreference = 'Stop'

# Each script has already written why it failed, so a failure only ends this one.
function Invoke-Script($name, $arguments) {
    $json = & (Join-Path $PSScriptRoot $name) @arguments | Out-String
    if ($LASTEXITCODE -ne 0) { exit 1 }
    $json | ConvertFrom-Json
}

function Get-Temperatures {
    $sensors = (Invoke-Script 'Get-DiagnosticSnapshotJson.ps1' @{}).sensors
    [ordered]@{ cpuMax = $sensors.cpuMax; gpuMax = $sensors.gpuMax; motherboardMax = $sensors.motherboardMax }
}

try {
    $before = Get-Temperatures
    $stress = Invoke-Script 'Invoke-CpuStressJson.ps1' @{ Seconds = $Seconds }
    [ordered]@{ before = $before; after = (Get-Temperatures); stress = $stress } | ConvertTo-Json -Compress -Depth 4
    exit 0
} catch {
    [Console]::Error.WriteLine('장시간 부하 테스트를 실행하지 못했습니다: ' + $_.Exception.Message)
    exit 1
}
