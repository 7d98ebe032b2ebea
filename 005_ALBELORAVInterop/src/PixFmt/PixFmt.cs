using static ALBELOR.Sys.AlignmentChecks;

namespace ALBELOR.AV.Interop.PixFmt
{
}
