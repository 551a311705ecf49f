/*
 * Holds a process ID, a name stripped of any .exe ending, and a creation time, and looks up the
 * running process by ID.
 */
using System.IO;
namespace TaltaZa {
	public readonly struct ProcessResult {
		public int ProcessId { get; }
		public string ProcessName { get; }
		public ulong CreateTime { get; }
		public ProcessResult(int processId, string processName, ulong createTime) {
			if(processName != null && processName.EndsWith(".exe", System.StringComparison.OrdinalIgnoreCase)) {
				// If extension stripping throws, the name is kept unchanged.
				try { processName = System.IO.Path.GetFileNameWithoutExtension(processName); } catch { }
			}
			ProcessId = processId;
			ProcessName = processName ?? string.Empty;
			CreateTime = createTime;
		}
		public Process GetProcess() {
			// Returns null if lookup fails.
			try { return Process.GetProcessById(ProcessId); } catch { return null; }
		}
		public override string ToString() {
			return $"[PID: {ProcessId}] {ProcessName}";
		}
	}
}
