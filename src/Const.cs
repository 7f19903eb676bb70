/*
 * Gathers game-wide settings as static members read through the class name: rank and suit codes,
 * pile ids, pauses, counts and display numbers. Only RANKS and SUITS are readonly, and even their
 * elements can be reassigned; the other fields are plain statics that any code can change at
 * runtime.
 */
using UnityEngine;

public class Const
{
  public Const() { }

  /// <summary>
  /// Ranks run from A down to 2 and end with W, 14 codes in all; paired with one of the four SUITS
  /// through Card.index they give strings such as "TD".
  /// </summary>
  public static readonly string[] RANKS = {"A", "K", "Q", "J", "T", "9", "8", "7", "6", "5", "4", "3", "2", "W"};
  public static readonly string[] SUITS = {"S", "C", "D", "H"};
  
  public static int NEGATIVE_INT = -1;
  public static int N_DEAL_CARDS = 6;
  public static int maxPlayers = 4;
  public static int DIFFICULTY0_CHANGE_CHANCE = 100;
  public static int DIFFICULTY1_CHANGE_CHANCE = 60;
  public static int PLAY_PILE_ID = 10;
  public static int DISCARD_PILE_ID = 11;
  public static int TRUMP_PILE_ID = 12;
  public static int ATTACK_PILE_ID = 13;
  public static int DEF_PILE_ID = 14;
  public static int PLAYER_ID_START_NUMBER = 0;

  public static float PAUSE_FEW_CARD_DRAW = 0.1f;
  public static float PAUSE_MIDDLE = 0.65f;
  
  public static int defaultFramerate = 10;
 
  public static int DECK_MODERN_NO = 2;
  public static int BACK_RED_NO = 4;
  public static int BACK_GREEN_NO = 5;
  public static int DESK_BROWNWOOD_NO = 1;

  public static int HEIGHT_OF_DROPDOWN_OPTION = 50;
  
  public static string SITE_ADDRESS = "http://localhost:62277/api/";
  public static string SMTP_ADDRESS = "smtp.yandex.ru";
}
