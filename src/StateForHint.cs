/*
 * Pairs a state hash with the move list that solves it.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class StateForHint
{
    public ulong stateHash;
    public List<Move> solution;
}
