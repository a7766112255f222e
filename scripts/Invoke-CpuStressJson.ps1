# CPU stress: one worker a logical processor, all busy for -Seconds, counting units of work.
param([int]$Seconds = 10)
$ErrorActionPreference = 'Stop'
try {
    Add-Type -TypeDefinition @'
using System;
using System.Threading;

public static class ObraDorCpuStress
{
    // Each worker repeats a unit of floating-point work until the time is up; the units are added up.
    public static long Run(int seconds, int threads)
    {
        long total = 0;
        var end = DateTime.UtcNow.AddSeconds(seconds);
        var workers = new Thread[threads];
        for (int t = 0; t < threads; t++)
        {
            workers[t] = new Thread(() =>
            {
                long units = 0;
                double x = 1;
                while (DateTime.UtcNow < end)
                {
                    for (int i = 0; i < 10000; i++) x = Math.Sqrt(x + i);
                    units++;
                }
                Interlocked.Add(ref total, units);
            });
            workers[t].Start();
        }
        foreach (var worker in workers) worker.Join();
        return total;
    }
}
'@
    $threads = [Environment]::ProcessorCount
    $watch = [Diagnostics.Stopwatch]::StartNew()
    $operations = [ObraDorCpuStress]::Run($Seconds, $threads)
    [ordered]@{
        seconds = $Seconds
        threads = $threads
        operations = $operations
        operationsPerSecond = [math]::Round($operations / $watch.Elapsed.TotalSeconds, 1)
    } | ConvertTo-Json -Compress
    exit 0
} catch {
    [Console]::Error.WriteLine('CPU 부하 테스트를 실행하지 못했습니다: ' + $_.Exception.Message)
    exit 1
}
