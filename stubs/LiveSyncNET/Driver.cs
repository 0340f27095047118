// Stands in for the SDK's GPU driver check (IDriverUtility, IGpuValidationResult, ...). No graphics
// device is reachable here, so the issue it finds comes from the setting GPU_ISSUE (text of the issue;
// absent = drivers fine) and GPU_NAME; a found issue is put to the display handler: Yes continues.
namespace LiveSyncNET
{
    public enum GpuValidationUserChoice { Yes, No, Cancel }

    public interface IGpuValidationResult
    {
        string GetErrorTitle();
        string GenerateErrorText();
    }

    public interface IDriverIssueDisplayHandler
    {
        GpuValidationUserChoice ShowDriverIssueDialog(IGpuValidationResult validation);
    }

    public interface IDriverUtility
    {
        bool ValidateGraphicsDrivers();
    }

    public sealed class DriverUtility : IDriverUtility
    {
        private readonly IDriverIssueDisplayHandler displayHandler;

        public DriverUtility(IDriverIssueDisplayHandler displayHandler) => this.displayHandler = displayHandler;

        public bool ValidateGraphicsDrivers()
        {
            var issue = Settings.Get("GPU_ISSUE");
            if (issue == null)
                return true;
            var choice = displayHandler.ShowDriverIssueDialog(new GpuValidationResult(Settings.Get("GPU_NAME") ?? "Graphics device", issue));
            Logger.Log(LoggerLevel.WARNING, $"GPU driver issue \"{issue}\": user chose {choice}");
            return choice == GpuValidationUserChoice.Yes;
        }

        private sealed class GpuValidationResult : IGpuValidationResult
        {
            private readonly string device, issue;
            public GpuValidationResult(string device, string issue) { this.device = device; this.issue = issue; }
            public string GetErrorTitle() => "Graphics driver issue";
            public string GenerateErrorText() => $"{device}: {issue}\n\nThe viewer may not run correctly. Continue anyway?";
        }
    }
}
