/*
 * Seven prompt outcomes, where Ok is zero and so is the default value.
 */
namespace CalneVio.Shell.ViewModel
{
	public enum PromptResult
	{
		Ok,
		Cancel,
		Yes,
		No,
		Retry,
		Update,
		Close
	}
}
