# Memory test: writes a pattern into 1 MiB blocks, reads every block back and counts the blocks that differ.
param([int]$Megabytes = 256, [int]$Passes = 1, [switch]$RandomOrder)
$ErrorActionPreference = 'Stop'
try {
    # A byte loop in PowerShell would take minutes, so the pattern work is compiled (C# 5 for Windows PowerShell).
    Add-Type -TypeDefinition @'
public static class ObraDorMemoryPattern
{
    // The byte at i depends on the block and the pass, so a block left from an earlier pass or
    // written to the wrong place does not match.
    private static byte At(int i, int block, int pass) { return (byte)(i * 31 + (i >> 8) + block * 7 + pass * 13); }

    public static void Write(byte[] data, int block, int pass)
    {
        for (int i = 0; i < data.Length; i++) data[i] = At(i, block, pass);
    }

    public static bool Check(byte[] data, int block, int pass)
    {
        for (int i = 0; i < data.Length; i++) if (data[i] != At(i, block, pass)) return false;
        return true;
    }
}
'@
    $watch = [Diagnostics.Stopwatch]::StartNew()
    $blocks = New-Object 'byte[][]' $Megabytes
    for ($b = 0; $b -lt $Megabytes; $b++) { $blocks[$b] = New-Object byte[] 1MB }
    $errors = 0
    for ($pass = 1; $pass -le $Passes; $pass++) {
        foreach ($write in $true, $false) {
            $order = 0..($Megabytes - 1)
            # A game's heap is touched in no fixed order.
            if ($RandomOrder) { $order = Get-Random -InputObject $order -Count $Megabytes }
            foreach ($b in $order) {
                if ($write) { [ObraDorMemoryPattern]::Write($blocks[$b], $b, $pass) }
                elseif (-not [ObraDorMemoryPattern]::Check($blocks[$b], $b, $pass)) { $errors++ }
            }
        }
    }
    [ordered]@{
        megabytes = $Megabytes
        passes = $Passes
        randomOrder = [bool]$RandomOrder
        errors = $errors
        seconds = [math]::Round($watch.Elapsed.TotalSeconds, 2)
        ok = $errors -eq 0
    } | ConvertTo-Json -Compress
    exit 0
} catch {
    [Console]::Error.WriteLine('메모리 테스트를 실행하지 못했습니다: ' + $_.Exception.Message)
    exit 1
}
