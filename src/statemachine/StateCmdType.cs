/*
 * Lists the command kinds a state machine command reports through IStateCmd.Type.
 */
namespace aldetor.statemachine
{
	public enum StateCmdType
	{

		/// <summary>
		/// Numbering starts at 1, so 0, the default value, names no command.
		/// </summary>
		Wait = 1,
		MoveOnSpline,
		Spawn,
		TweenTo,
		TutorialPopup,
		ChangeGameState,
		HighlightObject,
		PlayerAction,
		SetTutorial,
		HighlightUI,
		ActivateUI,
		BlockButtons,
		UnblockButtons,
		TriggerGroup,
		WaitForButton,
		WaitForCondition,
		TrackEvent,
		Label,
		Jump,
		AssignAbility,
		TriggerAnimator,
		LaunchProjectile,
		SpawnSubCommandGroup,
		WaitForSubCommandGroup,
		BossAction,
		WaitForBossCondition,
		LaserBeam,
		ContextVariable,
		SelfDestruct,
		Signal,
		WaitForSignal,
		Wallet
	}
}
