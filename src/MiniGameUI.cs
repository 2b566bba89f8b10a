/*
 * Groups inspector-set references to a mini-game's dialogs and top panel in one component; Awake
 * is empty.
 */
using UnityEngine;

public class MiniGameUI : MonoBehaviour
{
    public WinDialog WinDialog;
    public HintDialog HintDialog;
    public MiniGames.MiniGameTopPanel MiniGameTopPanel;
    public CorrectMoveDialog CorrectMoveDialog;
    public TelvavelSpeakDialog TelvavelSpeakDialog;

    public void Awake()
    {
		
    }
}
