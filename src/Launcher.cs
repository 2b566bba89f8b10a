/*
 * Caps the frame rate at 30, then on Start subscribes to each behaviour's Init stream in array
 * order. Each stream starts only after the previous one completes.
 */
using System.Linq;
using UniRx;
using UnityEngine;

/// <summary>
/// Инициализирует всё.
/// </summary>
public class Launcher : MonoBehaviour
{
    [SerializeField] 
    private InitableBehaviour[] _behaviours;

    private bool _launched;

    void Awake()
    {
		Application.targetFrameRate = 30;
	}

    void Start()
    {
        _behaviours.Select(x => x.Init()).Concat().Subscribe();
    }
}
