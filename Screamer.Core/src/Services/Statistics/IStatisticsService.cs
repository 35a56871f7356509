/*
 * Receives counts of downloaded bytes as an integer per report.
 */
namespace Screamer.Core.Services.Statistics;

public interface IStatisticsService
{
  void ReportDownloadedBytes(int byteCount);
}
