/*
 * Asset holding the card sprites of one deck, created from the asset menu and filled in the
 * inspector. The fields form four groups of thirteen, each group sharing a leading letter and
 * running 2–9, T, J, Q, K, A. BW and RW are two further sprites.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "DeckItem")]
public class DeckItem : ScriptableObject {
	/// <summary>
	/// Other code reads these fields by name, as RuleSwitchDeck reads SK for its preview, so
	/// renaming a field breaks those readers.
	/// </summary>
	public Sprite C2;
	public Sprite C3;
	public Sprite C4;
	public Sprite C5;
	public Sprite C6;
	public Sprite C7;
	public Sprite C8;
	public Sprite C9;
	public Sprite CT;
	public Sprite CJ;
	public Sprite CQ;
	public Sprite CK;
	public Sprite CA;

	public Sprite S2;
	public Sprite S3;
	public Sprite S4;
	public Sprite S5;
	public Sprite S6;
	public Sprite S7;
	public Sprite S8;
	public Sprite S9;
	public Sprite ST;
	public Sprite SJ;
	public Sprite SQ;
	public Sprite SK;
	public Sprite SA;

	public Sprite H2;
	public Sprite H3;
	public Sprite H4;
	public Sprite H5;
	public Sprite H6;
	public Sprite H7;
	public Sprite H8;
	public Sprite H9;
	public Sprite HT;
	public Sprite HJ;
	public Sprite HQ;
	public Sprite HK;
	public Sprite HA;
		
	public Sprite D2;
	public Sprite D3;
	public Sprite D4;
	public Sprite D5;
	public Sprite D6;
	public Sprite D7;
	public Sprite D8;
	public Sprite D9;
	public Sprite DT;
	public Sprite DJ;
	public Sprite DQ;
	public Sprite DK;
	public Sprite DA;

	public Sprite BW;
	public Sprite RW;
}
