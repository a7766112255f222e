# Snapshot of this PC for the scan: system, ready drives and the sensor reader's temperatures.
$ErrorActionPreference = 'Stop'
try {
    $root = Split-Path $PSScriptRoot -Parent
    $watch = [Diagnostics.Stopwatch]::StartNew()
    $reader = [IO.Path]::Combine($root, 'tools', 'ObraDorSensorReader', 'bin', 'Release', 'net8.0', 'ObraDorSensorReader.dll')
    # The reader prints one JSON object, a failure object with exit code 2 too: both are kept.
    $sensors = (& dotnet $reader | Out-String) | ConvertFrom-Json
    $drives = @([IO.DriveInfo]::GetDrives() | Where-Object { $_.IsReady -and $_.TotalSize -gt 0 } | ForEach-Object {
        [ordered]@{
            name = $_.Name
            format = $_.DriveFormat
            totalGb = [math]::Round($_.TotalSize / 1GB, 1)
            freeGb = [math]::Round($_.AvailableFreeSpace / 1GB, 1)
        }
    })
    [ordered]@{
        computerName = [Environment]::MachineName
        os = [Environment]::OSVersion.VersionString
        logicalProcessors = [Environment]::ProcessorCount
        drives = $drives
        seconds = [math]::Round($watch.Elapsed.TotalSeconds, 2)
        sensors = $sensors
    } | ConvertTo-Json -Compress -Depth 6
    exit 0
} catch {
    [Console]::Error.WriteLine('PC 정보를 수집하지 못했습니다: ' + $_.Exception.Message)
    exit 1
}
