/*
 * Switches the registered first-person player between rotation sources, movement sources, movement
 * modes and pitch inversion. The changes come from OSC messages, optional keyboard shortcuts and
 * the save controller's load and save events. Start maps OSC addresses to handlers that unbox the
 * first argument; for float flags they act only when it equals exactly 1, then forward to the
 * public setters. The setters act only when a player is held, which comes from the inspector in
 * Awake or from the first registerPlayer call. OnEnable and OnDisable pair the save event
 * subscriptions, and OnDisable also unmaps the rotation, movement and pitch addresses.
 */
using UnityEngine;
using Igloo;
using OscSimpl;

public class IglooInputController : MonoBehaviour
{

    /// <summary>
    /// Cached scene instance behind Instance; stays null until first accessed.
    /// </summary>
    private static IglooInputController instance;
    /// <summary>
    /// When true, Update checks the keyboard shortcuts each frame; otherwise only OSC messages and
    /// loaded settings change the player.
    /// </summary>
    public bool useKeyboardInput = false;
    /// <summary>
    /// Inspector-assigned player; if set, Awake copies it into player, overriding any player
    /// registered before Awake ran.
    /// </summary>
    public IglooFirstPersonController playerPublic;
    /// <summary>
    /// The player every setter acts on; null until Awake or registerPlayer supplies one.
    /// </summary>
    private IglooFirstPersonController player;
    private OscIn oscIn;

    /// <summary>
    /// Looks the component up with FindObjectOfType when nothing is cached or the cached object has
    /// been destroyed, since destroyed Unity objects test false; returns null if none exists in the
    /// scene.
    /// </summary>
    public static IglooInputController Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType<IglooInputController>();
            }
            return instance;
        }
    }

    void OnEnable()
    {
        // Subscribed here and removed in OnDisable, so a disabled controller does not react to
        // loads and saves.
        IglooSaveController.OnLoad += LoadSettings;
        IglooSaveController.OnSave += SaveSettings;

    }

    void OnDisable()
    {
        IglooSaveController.OnLoad -= LoadSettings;
        IglooSaveController.OnSave -= SaveSettings;
        oscIn.UnmapAll("/gameEngine/rotationInput/mouse");
        oscIn.UnmapAll("/gameEngine/rotationInput/gyrOSC");
        oscIn.UnmapAll("/gameEngine/rotationInput/XIMU");
        oscIn.UnmapAll("/gameEngine/invertPitch");
        oscIn.UnmapAll("/gameEngine/movementInput/unity");
        oscIn.UnmapAll("/gameEngine/movementInput/gyrOSC");
        oscIn.UnmapAll("/gameEngine/movementMode/walking");
        oscIn.UnmapAll("/gameEngine/movementMode/flying");
        oscIn.UnmapAll("/gameEngine/movementMode/ghost");
    }

    void Awake()
    {
        if (playerPublic != null)
        {
            player = playerPublic;
        }
    }

    void Start()
    {
        // IglooOSC must already exist with its receiver ready when this Start runs, because every
        // handler below attaches to that shared OscIn.
        oscIn = IglooOSC.Instance.oscIn;
        oscIn.Map("/gameEngine/rotationInput/mouse", setRotationOSCMouse);
        oscIn.Map("/gameEngine/rotationInput/gyrOSC", setRotationOSCGyrOSC);
        oscIn.Map("/gameEngine/rotationInput/XIMU", setRotationOSCXIMU);
        oscIn.Map("/gameEngine/invertPitch", setInvertPitchOSC);
        oscIn.Map("/gameEngine/movementInput/unity", setMovementOSCUnity);
        oscIn.Map("/gameEngine/movementInput/gyrOSC", setMovementOSCGyrOSC);

        oscIn.Map("/gameEngine/movementMode/walking", setMovementOSCWalking);
        oscIn.Map("/gameEngine/movementMode/flying", setMovementOSCFlying);
        oscIn.Map("/gameEngine/movementMode/ghost", setMovementOSCGhost);
        oscIn.Map("/unity/quit", quit);
    }

    void Update()
    {
        if (useKeyboardInput == true)
        {
            // Plain keys switch the rotation source: U selects STANDARD, G selects GYROSC and X
            // selects XIMU.
            if (Input.GetKeyDown(KeyCode.U))
            {
                setPlayerRotationInput(IglooFirstPersonController.ROTATION_INPUT.STANDARD);
            }
            if (Input.GetKeyDown(KeyCode.G))
            {
                setPlayerRotationInput(IglooFirstPersonController.ROTATION_INPUT.GYROSC);
            }
            if (Input.GetKeyDown(KeyCode.X))
            {
                setPlayerRotationInput(IglooFirstPersonController.ROTATION_INPUT.XIMU);
            }
            // With LeftShift held, G and U select the movement source, and F and W select the
            // movement mode.
            if (Input.GetKeyDown(KeyCode.G) && Input.GetKey(KeyCode.LeftShift))
            {
                setPlayerMovementInput(IglooFirstPersonController.MOVEMENT_INPUT.GYROSC);
            }
            if (Input.GetKeyDown(KeyCode.U) && Input.GetKey(KeyCode.LeftShift))
            {
                setPlayerMovementInput(IglooFirstPersonController.MOVEMENT_INPUT.STANDARD);
            }
            if (Input.GetKeyDown(KeyCode.F) && Input.GetKey(KeyCode.LeftShift))
            {
                setPlayerMovementMode(IglooFirstPersonController.MOVEMENT_MODE.FLYING);
            }
            if (Input.GetKeyDown(KeyCode.W) && Input.GetKey(KeyCode.LeftShift))
            {
                setPlayerMovementMode(IglooFirstPersonController.MOVEMENT_MODE.WALKING);
            }
        }
    }

    /// <summary>
    /// Only the first registration takes effect; later calls are ignored while a player is held.
    /// </summary>
    public void registerPlayer(IglooFirstPersonController _player)
    {
        if (player == null)
        {
            player = _player;
        }
    }

    /// <summary>
    /// Applies the saved movement input, movement mode, rotation input and pitch inversion in that
    /// order; without a player each call leaves nothing changed.
    /// </summary>
    private void LoadSettings()
    {
        IglooData iglooSaveData = IglooSaveController.Instance.iglooSaveData;
        //apply first player rotation input, then invert pitch
        setPlayerMovementInput(iglooSaveData.playerMovementInput);
        setPlayerMovementMode(iglooSaveData.playerMovementMode);
        setPlayerRotationInput(iglooSaveData.playerRotationInput);
        setInvertPitch(iglooSaveData.invertPitch);

    }

    /// <summary>
    /// Writes the player's four current settings into the same IglooData fields LoadSettings reads,
    /// so a save followed by a load restores them; a player must be held when OnSave fires.
    /// </summary>
    private void SaveSettings()
    {
        IglooSaveController.Instance.iglooSaveData.playerRotationInput = player.rotationInput;
        IglooSaveController.Instance.iglooSaveData.playerMovementInput = player.movementInput;
        IglooSaveController.Instance.iglooSaveData.playerMovementMode = player.movementMode;
        IglooSaveController.Instance.iglooSaveData.invertPitch = player.m_invertPitch;
    }

    /// <summary>
    /// Sets only the three listed sources; any other value passes through the switch without
    /// changing the player or logging. Without a player it logs and returns.
    /// </summary>
    public void setPlayerRotationInput(IglooFirstPersonController.ROTATION_INPUT input)
    {
        if (player != null)
        {
            switch (input)
            {
                case IglooFirstPersonController.ROTATION_INPUT.STANDARD:
                {
                    Debug.Log("IglooController - setting player rotation to MOUSE input");
                    player.rotationInput = IglooFirstPersonController.ROTATION_INPUT.STANDARD;
                    break;
                }
                case IglooFirstPersonController.ROTATION_INPUT.GYROSC:
                {
                    Debug.Log("IglooController - setting player rotation to GyrOSC input");
                    player.rotationInput = IglooFirstPersonController.ROTATION_INPUT.GYROSC;
                    break;
                }
                case IglooFirstPersonController.ROTATION_INPUT.XIMU:
                {
                    Debug.Log("IglooController - setting player rotation to XIMU input");
                    player.rotationInput = IglooFirstPersonController.ROTATION_INPUT.XIMU;
                    break;
                }
            }
        }
        else
        {
            Debug.Log("Igloo Controller - Player has not been set");
        }
    }

    /// <summary>
    /// Same pattern as setPlayerRotationInput, for the two listed movement sources.
    /// </summary>
    public void setPlayerMovementInput(IglooFirstPersonController.MOVEMENT_INPUT input)
    {
        if (player != null)
        {
            switch (input)
            {
                case IglooFirstPersonController.MOVEMENT_INPUT.STANDARD:
                {
                    Debug.Log("IglooController - setting player movement to Unity input");
                    player.movementInput = IglooFirstPersonController.MOVEMENT_INPUT.STANDARD;
                    break;
                }
                case IglooFirstPersonController.MOVEMENT_INPUT.GYROSC:
                {
                    Debug.Log("IglooController - setting player movement to GyrOSC input");
                    player.movementInput = IglooFirstPersonController.MOVEMENT_INPUT.GYROSC;
                    break;
                }
            }
        }
        else
        {
            Debug.Log("Igloo Controller - Player has not been set");
        }
    }

    /// <summary>
    /// Assigns the value directly with no switch, so every MOVEMENT_MODE value, including
    /// FLYING_GHOST, is accepted.
    /// </summary>
    public void setPlayerMovementMode(IglooFirstPersonController.MOVEMENT_MODE input)
    {
        if (player != null)
        {
            player.movementMode = input;
            Debug.Log("Igloo Controller - setting movement mode to :  " + input);
        }
        else
        {
            Debug.Log("Igloo Controller - Player has not been set");
        }
    }

    void setRotationOSCMouse(OscMessage message)
    {
        Debug.Log(message);
        // The first argument must be a boxed float, because unboxing an int or any other type
        // throws. Only exactly 1 triggers the change, so a 0, such as a released toggle, is
        // ignored; the other float handlers below follow the same rule.
        float input = (float)message.args[0];
        if (input == 1f)
        {
            setPlayerRotationInput(IglooFirstPersonController.ROTATION_INPUT.STANDARD);
        }
    }

    void setRotationOSCGyrOSC(OscMessage message)
    {
        Debug.Log(message);
        float input = (float)message.args[0];
        if (input == 1f)
        {
            setPlayerRotationInput(IglooFirstPersonController.ROTATION_INPUT.GYROSC);
        }
    }

    void setRotationOSCXIMU(OscMessage message)
    {
        Debug.Log(message);
        float input = (float)message.args[0];
        if (input == 1f)
        {
            setPlayerRotationInput(IglooFirstPersonController.ROTATION_INPUT.XIMU);
        }
    }

    void setInvertPitchOSC(OscMessage message)
    {
        Debug.Log(message);
        // Needs an OSC boolean argument; unlike the float handlers, both true and false are
        // applied.
        bool input = (bool)message.args[0];
        setInvertPitch(input);
    }

    /// <summary>
    /// Shared by the OSC handler and LoadSettings. It logs the value even when no player is held,
    /// and in that case nothing changes.
    /// </summary>
    public void setInvertPitch(bool value)
    {
        Debug.Log("Invert Pitch set to: " + value);
        if (player != null)
        {
            player.m_invertPitch = value;
        }
    }

    void setMovementOSCUnity(OscMessage message)
    {
        Debug.Log(message);
        float input = (float)message.args[0];
        if (input == 1f)
        {
            setPlayerMovementInput(IglooFirstPersonController.MOVEMENT_INPUT.STANDARD);
        }
    }

    void setMovementOSCGyrOSC(OscMessage message)
    {
        Debug.Log(message);
        float input = (float)message.args[0];
        if (input == 1f)
        {
            setPlayerMovementInput(IglooFirstPersonController.MOVEMENT_INPUT.GYROSC);
        }
    }

    void setMovementOSCWalking(OscMessage message)
    {
        Debug.Log(message);
        float input = (float)message.args[0];
        if (input == 1f)
        {
            setPlayerMovementMode(IglooFirstPersonController.MOVEMENT_MODE.WALKING);
        }
    }

    void setMovementOSCFlying(OscMessage message)
    {
        Debug.Log(message);
        float input = (float)message.args[0];
        if (input == 1f)
        {
            setPlayerMovementMode(IglooFirstPersonController.MOVEMENT_MODE.FLYING);
        }
    }

    /// <summary>
    /// The ghost address selects FLYING_GHOST, a mode the keyboard shortcuts do not offer.
    /// </summary>
    void setMovementOSCGhost(OscMessage message)
    {
        Debug.Log(message);
        float input = (float)message.args[0];
        if (input == 1f)
        {
            setPlayerMovementMode(IglooFirstPersonController.MOVEMENT_MODE.FLYING_GHOST);
        }
    }

    /// <summary>
    /// Passes straight through to the player's own flag, so a player must be held before this is
    /// read or written.
    /// </summary>
    public bool PlayerFrozen
    {
        get
        {
            return player.PlayerFrozen;
        }
        set
        {
            player.PlayerFrozen = value;
        }
    }

    /// <summary>
    /// Handler for /unity/quit; it logs the message and takes no further action.
    /// </summary>
    void quit(OscMessage message)
    {
        Debug.Log(message);
    }


}
