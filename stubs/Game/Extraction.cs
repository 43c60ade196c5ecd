// Stand-in for the game's round and extraction classes: RoundDirector (the level's extraction
// points and the one in use) and ExtractionPoint (a point that is discovered by a click, opens,
// waits for the haul and completes).
using System.Collections.Generic;
using UnityEngine;

public class RoundDirector : MonoBehaviour
{
    public static RoundDirector instance;

    /// <summary>
    /// True while an extraction point has been discovered and is not yet complete.
    /// </summary>
    public bool extractionPointActive;

    /// <summary>
    /// The level's extraction point objects.
    /// </summary>
    public List<GameObject> extractionPointList = new List<GameObject>();

    /// <summary>
    /// The point discovered last.
    /// </summary>
    public ExtractionPoint extractionPointCurrent;

    private void Awake()
    {
        instance = this;
    }
}

public class ExtractionPoint : MonoBehaviour
{
    /// <summary>
    /// A point's life: Idle until discovered, Active while it opens, Extracting while it waits
    /// for the haul, then Complete. Idle is the zero value.
    /// </summary>
    public enum State
    {
        Idle,
        Active,
        Extracting,
        Complete,
        PermanentComplete,
        Hidden
    }

    public State currentState = State.Idle;

    /// <summary>
    /// A locked point cannot be discovered.
    /// </summary>
    public bool isLocked;

    /// <summary>
    /// Set when the point is to complete without its haul being counted; read by the game's haul
    /// logic, which the stand-in does not have.
    /// </summary>
    public bool isCompletedRightAway;

    /// <summary>
    /// How long an Active point takes to open before it starts extracting.
    /// </summary>
    public float openTime = 1f;

    /// <summary>
    /// Time spent in the current state.
    /// </summary>
    public float stateTimer;

    /// <summary>
    /// The player's click on an idle, unlocked point: it becomes Active and the round's current
    /// point.
    /// </summary>
    public void OnClick()
    {
        if (isLocked || currentState != State.Idle)
        {
            return;
        }
        StateSet(State.Active);
        RoundDirector director = RoundDirector.instance;
        if (director)
        {
            director.extractionPointCurrent = this;
            director.extractionPointActive = true;
        }
    }

    /// <summary>
    /// Moves the point to the state. On Complete the round no longer has an active point.
    /// </summary>
    public void StateSet(State newState)
    {
        currentState = newState;
        stateTimer = 0f;
        if (newState == State.Complete && RoundDirector.instance)
        {
            RoundDirector.instance.extractionPointActive = false;
        }
    }

    /// <summary>
    /// An Active point finishes opening after openTime (a small tolerance absorbs the sum of the
    /// frame steps) and moves to Extracting.
    /// </summary>
    private void Update()
    {
        stateTimer += Time.deltaTime;
        if (currentState == State.Active && stateTimer >= openTime - 0.0001f)
        {
            StateSet(State.Extracting);
        }
    }
}
