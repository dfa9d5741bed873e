/*
 * Outcomes an ad display can report: failed, skipped or finished.
 */
namespace UnityEngine.Advertisements {
	public enum ShowResult {
		Failed,
		Skipped,
		Finished,
	}
}
