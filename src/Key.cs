/// <summary>
/// PlayerPrefs and localization keys. Keys starting with "s_" are settings and keys starting with
/// "r_" are rules. Renaming a value loses the saved data under the old key.
/// </summary>
public class Key
{
    //settings
    public static string isLandscape = "s_islandscape";
    public static string sound = "s_sound";
    public static string powerSaving = "s_powersaving";
    public static string animationSpeed = "s_animationspeed";
    public static string difficulty = "s_difficulty";
    public static string sort = "s_sort";
    public static string isAutoTurn = "s_autoturn";
    public static string isAutoDefenceConfirm = "s_autodefenceconfirm";
    public static string playerName = "s_playername";
    public static string botName1 = "s_playername1";
    public static string botName2 = "s_playername2";
    public static string botName3 = "s_playername3";
    public static string player = "s_player";       // default player name
    public static string flint = "s_flint";         // default bot name1
    public static string silver = "s_silver";       // default bot name2
    public static string pew = "s_pew";             // default bot name3

    //rules
    public static string equallyEndDistribution = "r_equallyenddistribution";
    public static string izPodDuraka = "r_izpodduraka";
    public static string attackOnlyNeighbors = "r_attackonlyneighbors";
    public static string isTransfer = "r_transfer";
    public static string isSpadesBySpades = "r_spadesbyspades";
    public static string ifTrumpIsSpade = "r_iftrumpisspade";
    public static string isTrumpDiamonds = "r_trumpisdiamonds";
    public static string reshuffleSameSuit = "r_reshufflesamesuit";
    public static string firstDefendFiveCards = "r_firstdefendfivecards";
    public static string maxAtackSix = "r_maxatacksix";
    public static string noAtackIfPlayerTake = "r_noatackifplayertake";
    public static string firstTurnNotTransfer = "r_firstturnnottransfer";
    public static string gameType = "r_gametype";
    /// <summary>
    /// Picks between playing to a target score and playing a fixed number of rounds.
    /// </summary>
    public static string isRounds = "r_isrounds";           // false = game to ... score, true = game for nRounds
    public static string finalScoreToWin = "r_winscore";    //score when game is over
    public static string finalScore = "r_losescore";          //score when game is over
    public static string nRounds = "r_rounds";              // n rounds when game is over
    public static string nPlayers = "r_nplayers";           // n players
    public static string deckSize = "r_decksize";           // deck size

    //special rules for trick-taking
    public static string isJokers = "r_jokers";
    public static string isColorJokers = "r_colorjokers";
    public static string nDealCards = "r_ndealcards";
    public static string addRule = "r_addrule";

    //special cards
    public static string trump = "r_specialV0";                      // Trump card
    public static string drawAndPassNext = "r_specialV1";            // Draw 2 + pass
    public static string drawAndTurnNext = "r_specialV2";            // Draw 2 + turn next
    public static string drawPrevious = "r_specialV3";               // Draw to previous player
    public static string skipNext = "r_specialV4";                   // Skip
    public static string mustBeCovered = "r_specialV5";              // This card must be covered
    public static string anyNext = "r_specialV6";                    // Next card can be any
    public static string wildcard = "r_specialV7";                   // Wildcard
    public static string reverse = "r_specialV8";                    // Reverse
    public static string cancelDraw = "r_specialV9";                 // Cancel draw

    //special rules
    public static string drawOption = "r_drawoption";
    public static string stackSkip = "r_stackskip";
    public static string stackDraw = "r_stackdraw";
    public static string coverReturningTurn = "r_coverreturningturn";
    public static string oneTurnSameRank = "r_oneturnsamerank";
    public static string oneTurnMarriage = "r_oneturnmarriage";
    public static string denyReorder = "r_denyreorder";
    /// <summary>
    /// Same string as isColorJokers, so both keys read and write the same stored value.
    /// </summary>
    public static string colorJokers = "r_colorjokers";             // play dialog then select Joker (after first card in dialog)

    //scoring
    public static string lastTrumpsDiscardTogether = "r_lasttrumpsdiscardtogether";
    public static string costJoker = "r_scorew";
    public static string costA = "r_scorea";
    public static string costK = "r_scorek";
    public static string costQ = "r_scoreq";
    public static string costJ = "r_scorej";
    public static string doubleIfLastCardTrump = "r_doubleiftrump";
    public static string zeroingScore = "r_zeroingscore";

    //special scoring
    public static string scoreCard = "r_scoreV0";
    public static string scoreIfRemainCard = "r_scoreV1";
    public static string scoreIfRemainCards = "r_scoreV2";
    public static string subtractIfLastCard = "r_scoreV3";

    //purchase
    public static string showInterstitial = "ShowInterstitial";
    public static string isRemoveAdPurchased = "irap";

    //game board end
    public static string cancel = "gbe_cancel";
    public static string save = "save";
}
