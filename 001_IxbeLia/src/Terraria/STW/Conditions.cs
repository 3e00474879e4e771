/*
 * Two parameterless delegate types that each return a bool, for pluggable yes-or-no checks.
 */
namespace Terraria.STW
{
	public delegate bool TriggerConditions();
	public delegate bool RewardConditions();
}
