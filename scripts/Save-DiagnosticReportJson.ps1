# Saves the scan's snapshot as reports/diagnostic-yyyyMMdd-HHmmss.json and answers its path.
$ErrorActionPreference = 'Stop'
try {
    $root = Split-Path $PSScriptRoot -Parent
    $snapshot = & (Join-Path $PSScriptRoot 'Get-DiagnosticSnapshotJson.ps1') | Out-String
    # The snapshot script has already written why it failed.
    if ($LASTEXITCODE -ne 0) { exit 1 }
    $now = Get-Date
    $folder = Join-Path $root 'reports'
    [void][IO.Directory]::CreateDirectory($folder)
    $path = Join-Path $folder ('diagnostic-' + $now.ToString('yyyyMMdd-HHmmss') + '.json')
    [IO.File]::WriteAllText($path, $snapshot.Trim(), [Text.UTF8Encoding]::new($false))
    [ordered]@{ path = $path; savedAt = $now.ToString('yyyy-MM-dd HH:mm:ss') } | ConvertTo-Json -Compress
    exit 0
} catch {
    [Console]::Error.WriteLine('진단 보고서를 저장하지 못했습니다: ' + $_.Exception.Message)
    exit 1
}
