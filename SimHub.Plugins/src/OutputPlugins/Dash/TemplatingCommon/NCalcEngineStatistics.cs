/*
 * Holds process-wide counters of created, reused and evaluated formulas, and turns the evaluation
 * counters into per-second rates. Each getter first calls UpdateStatistics. At most about every
 * half second, that method divides how much each counter grew since the last snapshot by the
 * elapsed time, then stores new snapshots. Between refreshes, the getters return the rates from
 * the previous refresh.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using System;

public static class NCalcEngineStatistics
{
    public static long ReusedNCALCFormulas = 0;
    public static long CreatedNCALCFormulas = 0;
    public static long ReusedJSFormulas = 0;
    public static long CreatedJSFormulas = 0;

    public static long EvaluatedJsFormulas = 0;
    public static long EvaluatedNcalcFormulas = 0;
    public static long EvaluatedOptimizedNcalcFormulas = 0;
    public static long CachedFormulas = 0;


    /// <summary>
    /// Counter values from the last refresh; each rate is computed against these.
    /// </summary>
    public static long LastEvaluatedJsFormulas = 0;
    public static long LastEvaluatedNcalcFormulas = 0;
    public static long LastEvaluatedOptimizedNcalcFormulas = 0;
    public static long LastCachedFormulas = 0;

    /// <summary>
    /// Per-second rates from the last refresh, returned by the Get methods.
    /// </summary>
    public static double LastEvaluatedJsFormulasPS = 0;
    public static double LastEvaluatedNcalcFormulasPS = 0;
    public static double LastEvaluatedOptimizedNcalcFormulasPS = 0;
    public static double LastCachedFormulasPS = 0;

    public static double GetJSFormulasPerSecond()
    {
        UpdateStatistics();

        return LastEvaluatedJsFormulasPS;
    }

    public static double GetNalcFormulasPerSecond()
    {
        UpdateStatistics();

        return LastEvaluatedNcalcFormulasPS;
    }

    public static double GetOptimizedNalcFormulasPerSecond()
    {
        UpdateStatistics();

        return LastEvaluatedOptimizedNcalcFormulasPS;
    }

    public static double GetCachedFormulasPerSecond()
    {
        UpdateStatistics();

        return LastCachedFormulasPS;
    }

    public static DateTime LastMeasure = DateTime.Now;
    private static object MeasureLock = new object();

    private static void UpdateStatistics()
    {
        if ((DateTime.Now - LastMeasure).TotalMilliseconds > 500)
        {
            lock (MeasureLock)
            {
                // The check is repeated inside the lock so that callers racing past the first
                // check do not refresh twice or compute rates over a near-zero interval.
                if ((DateTime.Now - LastMeasure).TotalMilliseconds > 500)
                {
                    // Example: 400 new NCalc evaluations over 0.8 seconds give a rate of 500 per
                    // second.
                    var elapsed = (DateTime.Now - LastMeasure).TotalSeconds;
                    LastEvaluatedJsFormulasPS = (EvaluatedJsFormulas - LastEvaluatedJsFormulas) / elapsed;
                    LastEvaluatedNcalcFormulasPS = (EvaluatedNcalcFormulas - LastEvaluatedNcalcFormulas) / elapsed;
                    LastEvaluatedOptimizedNcalcFormulasPS = (EvaluatedOptimizedNcalcFormulas - LastEvaluatedOptimizedNcalcFormulas) / elapsed;
                    LastCachedFormulasPS = (CachedFormulas - LastCachedFormulas) / elapsed;

                    // Snapshots and LastMeasure are updated after the rates, so the next refresh
                    // counts only what happened since this one.
                    LastEvaluatedJsFormulas = EvaluatedJsFormulas;
                    LastEvaluatedNcalcFormulas = EvaluatedNcalcFormulas;
                    LastEvaluatedOptimizedNcalcFormulas = EvaluatedOptimizedNcalcFormulas;
                    LastCachedFormulas = CachedFormulas;

                    LastMeasure = DateTime.Now;
                }
            }
        }
    }
}
