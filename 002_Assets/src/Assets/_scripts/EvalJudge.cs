// The judgement of a tap, from the closest timing to a miss.
public enum EvalJudge
{
	Marvelous,
	Perfect,
	Great,
	Cool,
	Bad,
	Miss
}
