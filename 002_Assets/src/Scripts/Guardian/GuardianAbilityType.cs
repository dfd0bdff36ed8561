// The abilities a guardian lends its band; the number is part of the GuardiansTable attribute "Ability_<level>_<type>".
public enum GuardianAbilityType {
	AutoPerfect,
	AntiMiss,
	EasyPerfectBoost,
	ExpBoost,
	ScoreBoost
}
