/// <summary>
/// Tutorial steps that code outside the tutorial compares Tutorial.currentStep with. DiveDown is
/// the tap counter lesson, which ends in a smashdown dive; up to it the counter prompts are the
/// tutorial's own.
/// </summary>
public static class TutorialStep
{
	public const Tutorial.Step NONE = Tutorial.Step.None;
	public const Tutorial.Step DiveDown = Tutorial.Step.part_1_15a;
}
