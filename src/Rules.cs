/*
 * Serializable table options that GameEngine reads to pick the deck size, the trump, who opens
 * after a loss, and which moves and card limits apply.
 */
using System;

[Serializable]
public class Rules {
	public int nPlayers;
	public int deckSise;
	public bool izPodDuraka;
    public bool attackOnlyNeighbors;
    public bool isTransfer;
    public bool isSpadesBySpades;
	public int ifTrumpIsSpade;
	public bool isTrumpDiamonds;
	public bool reshuffleSameSuit;
	public bool firstDefendFiveCards;
    public bool maxAtackSix;
    public bool noAtackIfPlayerTake;
    public bool firstTurnNotTransfer;
    public bool equallyEndDistribution;
}
