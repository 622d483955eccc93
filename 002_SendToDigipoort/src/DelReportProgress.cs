/*
 * Declares a parameterless void delegate type, so handlers receive no progress data.
 */
namespace SendToDigipoort
{
    public delegate void DelReportProgress();
}
