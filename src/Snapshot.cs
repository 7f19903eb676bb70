/*
 * Saved game state filled by GameEngine.GetSnapshot and read by LoadGame. Players are stored as
 * seat indexes into startPlayers, with -1 for none. Cards are matched back to the engine's deck by
 * id on load.
 */
using System.Collections.Generic;

public class Snapshot
{
    public Rules rules;
    public Pile discardPile;
    public Pile playPile;
    public Pile trumpPile;
    public Pile attackPile;
    public Pile defPile;
    public List<int> defAddress;

    public Player[] startPlayers;
    public List<int> playersSeatNo;
    public int queueSeatNo;
    public int defenderSeatNo;
    public State state;
    public int lastFatalityPlayerSeatNo;
    public int lastAttackerSeatNo;
    public int firstAttackerSeatNo;
    public bool isFirstBito;
    public string trump; //trump card suit
    public string epaulets;
    public bool epauletsAtack;
    public int durakSeatNo;
    public bool isReshuffle;
}
