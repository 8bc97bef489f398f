/*
 * Severity enum whose Obsolete error flag makes any use fail to compile.
 */
using System;

namespace Xamarin
{
    [Obsolete ("Use Xamarin.Insights.ReportSeverity instead", true)]
    public enum ReportSeverity {
        Warning,
        Error,
    }
}
