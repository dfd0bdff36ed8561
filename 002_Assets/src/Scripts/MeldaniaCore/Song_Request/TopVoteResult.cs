using System;

// The core/tpvs answer: the most voted song requests.
[Serializable]
public class TopVoteResult
{
    public TopVoteData[] verify;
}
