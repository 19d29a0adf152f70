/*
 * Drives a grid of step tiles from layouts loaded out of a JSON resource. BuildTiles either takes
 * pooled tiles from a prefab or reuses child tiles, gives each one its TileType, and counts how
 * many cells the player must step on. Tiles report presses back through OnTileChangeAttempt, which
 * raises SuccessCount until it reaches that target and fires completion, or on a wrong step in a
 * lockable layout resets the count and fires failure. Pings from other behaviours switch layouts,
 * lock or unlock the grid, or play a glow path or a wave across it. LockAll, ShowPath and MakeWave
 * build the grid first if no layout is deployed, and saved state holds the layout index, the count
 * and each tile in row-major order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using ZaldeLix.Identifiable;
using UnityEngine;
using UnityEngine.Serialization;

public class PatternStepTileController : StepTileController {
    [SerializeFieldWithName("Failure")]
    [FormerlySerializedAs("onReset")]
    public BehaviourTriggerCollection onFailure;
    [SerializeFieldWithName("Completion")]
    public BehaviourTriggerCollection onComplete;

    [FormerlySerializedAs("glowColor")]
    [SerializeFieldWithName("Bright Path Color")]
    [ColorUsage(true, true)]
    public Color pathColor;
    [SerializeFieldWithName("Bad Certainty")]
    public Color failColor;

    [SerializeFieldWithName("Wave color")]
    public Color waveColor;

    [SerializeFieldWithName("Tile down color")]
    public Color tileDownColor;

    [SerializeFieldWithName("Time between Glow")]
    public float timeBetweenGlow = 0.4f;

    [SerializeFieldWithName("Wave Hold Time")]
    public float waveHoldTime = 0.2f;
    [SerializeFieldWithName("Wave Time between Glow")]
    public float wavetimeBetweenGlow = 0.1f;
    [SerializeFieldWithName("Wave randomness")]
    public float waveRandomness = 0.2f;

    [SerializeFieldWithName("Tile Offset")]
    public float tileOffset = 2f;

    private SavedTileLayouts storedData;
    /// <summary>
    /// Lazy-loads the layout list: the first read, while StoredData is null, loads SavedTileLayouts
    /// from its resource path, stores it, and later reads reuse it.
    /// </summary>
    public List<TileLayout> savedLayouts => StoredData != null ? 
        StoredData.savedLayouts : 
        (StoredData = JSONResource.LoadAsResource<SavedTileLayouts>(SavedTileLayouts.RESOURCE_PATH)).savedLayouts;

    // Our prefab tile that we cycle through when allocating the tiles or when creating the board
    public PatternStepTile tilePrefab;

    // Our current layout that we selected in our stored data
    [HideInInspector]
    public int currentlySelectedLayout;

    /// <summary>
    /// Indexes with the raw field, so it throws if the field was set past the end of the list.
    /// </summary>
    public TileLayout CurrentLayout => savedLayouts[currentlySelectedLayout];

    /// <summary>
    /// When true, tiles are pooled instances of tilePrefab made by BuildTiles; when false, the
    /// child PatternStepTile components are used and must match the layout's cell count.
    /// </summary>
    public bool instantiateTiles;
    // Check if we already deployed our layout
    private bool layoutDeployed;

    // When we deploy a layout we work out what the correct activation goal should be
    // depending on how many valid player tiles that layout has
    private int successTarget;

    /// <summary>
    /// Completion is checked only on assignment through this property and only while a layout is
    /// deployed, and it needs exact equality: with a target of 5, setting 5 fires LayoutCompleted,
    /// but jumping from 4 to 6 does not.
    /// </summary>
    public override int SuccessCount {
        get {
            return successCount;
        }
        set {
            successCount = value;
            if (layoutDeployed) {
                if (successCount == successTarget) {
                    LayoutCompleted();
                }
            }
        }
    }

    // Our dictionary for let's us know which player used which tile, so that we can better
    // Limit their movement pattern on the floor
    private Dictionary<GameObject, PatternStepTile> usedTiles = new Dictionary<GameObject, PatternStepTile>();


    #region InitialTileSetup
    /// <summary>
    /// Assigning this never rebuilds the grid; callers follow it with BuildTiles.
    /// </summary>
    public int CurrentlySelectedLayout
    {
        get { return currentlySelectedLayout; }
        set 
        {

            // Reading savedLayouts here can trigger the lazy load. The value is clamped to
            // 0..savedLayouts.Count, so a negative index such as -3 becomes 0.
            currentlySelectedLayout = Mathf.Clamp(value, 0, savedLayouts.Count);
        }
    }

    public SavedTileLayouts StoredData {
        get {
            return storedData;
        }
        set {
            storedData = value;
        }
    }

    /// <summary>
    /// One serialized grid: validTiles holds size.x * size.y cells in row-major order, where cell
    /// (x, y) is at index x + y * size.x. For a 4x3 layout, cell (1, 2) is index 1 + 2 * 4 = 9.
    /// </summary>
    [System.Serializable]
    public class TileLayout {
        // Storage of all of our valid tiles to assess against on our x axis
        public TileType[] validTiles;
        /// <summary>
        /// Reuses TileVisuals as a width/height pair: x is the column count, y the row count, and
        /// its tile field carries no meaning here.
        /// </summary>
        public TileVisuals size;
        /// <summary>
        /// Ordered cells that ShowPath and GlowRoutine light up one after another, in list order.
        /// </summary>
        public List<TileVisuals> glowPoints = new List<TileVisuals>();

        /// <summary>
        /// Lockable layouts lock the grid on completion and on a wrong step, and a wrong step there
        /// also counts as a failure.
        /// </summary>
        public bool lockable;

        // Empty constructor for no valid tiles
        public TileLayout(int x, int y) {
            size.x = x;
            size.y = y;
            // The new array is zero-filled, so every cell starts as Invalid.
            validTiles = new TileType[x * y];
        }

        // Empty constructor for no valid tiles
        public TileLayout(int x, int y, string name) {
            this.name = name;
            size.x = x;
            size.y = y;
            validTiles = new TileType[x * y];
        }

        /// <summary>
        /// A grid coordinate with a tile type; equality looks only at x and y, so two entries for
        /// the same cell with different types count as equal.
        /// </summary>
        [System.Serializable]
        public struct TileVisuals : System.IEquatable<TileVisuals> {
            public int x;
            public int y;
            public TileType tile;

            /// <summary>
            /// Defaults the type to PlayerValid, which is also what RecalcTiles stores in size when
            /// it uses this constructor.
            /// </summary>
            public TileVisuals(int x, int y) {
                tile = TileType.PlayerValid;
                this.x = x;
                this.y = y;
            }

            public void Set(int x, int y) {
                this.x = x;
                this.y = y;
            }

            public bool Compare(int x, int y) {
                return (this.x == x && this.y == y);
            }

            public bool Compare(TileVisuals comp) {
                return (x == comp.x && y == comp.y);
            }

            public bool Equals(TileVisuals other) {
                return Compare(other.x, other.y);
            }
        }

        /// <summary>
        /// Bit flags: PlayerBoxValid is PlayerValid | BoxValid (3), and NonExistant (4) is a
        /// separate bit, so a cell can carry several at once.
        /// </summary>
        [System.Flags]
        public enum TileType {
            Invalid = 0,
            PlayerValid = 1,
            BoxValid = 2,
            PlayerBoxValid = PlayerValid | BoxValid,
            NonExistant = 4
        }

        public string name = "New Layout";
        /// <summary>
        /// Maps grid x to -z and grid y to -x, then shifts by half the grid so it centres on the
        /// origin. For size 3 by 2, cell (0, 0) gives (0.5, 0, 1) and cell (2, 1) gives (-0.5, 0,
        /// -1); callers scale this by tileOffset.
        /// </summary>
        public Vector3 GetPosition(int x, int y) {
            Vector3 pos = new Vector3(-(float)y, 0, -(float)x);
            pos.x += -.5f + (size.y / 2f);
            pos.z += -.5f + (size.x / 2f);
            return pos;
        }

        // Helper method for converting our 2D array into a 1D array and finding out
        // whether the tile is valid or not
        public TileType TileLookup(int x, int y) {
            // No bounds check: x must be below size.x and y below size.y, or the read goes to the
            // wrong cell or past the array.
            int index = x + y * size.x;

            return validTiles[index];
        }

        public Color GetTileColor(int x, int y) {
            return GetColor(TileLookup(x, y));
        }

        /// <summary>
        /// The combined check comes first so a tile with both bits is magenta; the later branches
        /// use exact equality, so a mix such as PlayerValid | NonExistant (5) falls through to the
        /// grey default.
        /// </summary>
        public static Color GetColor(TileType type) {
            if ((type & TileType.PlayerBoxValid) == TileType.PlayerBoxValid)
                return new Color(1, 0, 1, 1);
            else if (type == TileType.PlayerValid)
                return new Color(1, 0.1f, 0.1f, 1);
            else if (type == TileType.BoxValid)
                return new Color(0.1f, 0.8f, 1, 1);
            else if (type == TileType.NonExistant)
                return new Color(0, 0, 0, 0.9f);
            else
                return new Color(0.6f, 0.6f, 0.6f, 0.8f);
        }

        /// <summary>
        /// True when every bit of type is set in the cell, so asking for Invalid (0) is true for
        /// every cell.
        /// </summary>
        public bool Contains(int index, TileType type) {
            return (validTiles[index] & type) == type;
        }

        public bool Contains(int x, int y, TileType type) {
            int index = x + y * size.x;

            return Contains(index, type);
        }

        /// <summary>
        /// Builds a separate layout: glowPoints are structs and are added one by one, and the cell
        /// array is copied cell by cell, so editing the copy leaves this one unchanged.
        /// </summary>
        public TileLayout Copy() {
            TileLayout newLayout = new TileLayout(size.x, size.y, name);
            newLayout.lockable = this.lockable;

            foreach (TileVisuals vis in glowPoints) {
                newLayout.glowPoints.Add(vis);
            }

            for (int y = 0; y < size.y; y++) {
                for (int x = 0; x < size.x; x++) {

                    newLayout.validTiles[x + y * size.x] = validTiles[x + y * size.x];
                }
            }

            return newLayout;
        }

        /// <summary>
        /// Resizes while keeping cells that fall inside both sizes and clears the glow path. Going
        /// from 3x2 to 2x3, cell (1, 1) keeps its old type while cell (1, 2) was outside the old
        /// grid and starts as Invalid.
        /// </summary>
        public void RecalcTiles(int newX, int newY) {
            TileType[] tiles = new TileType[newX * newY];
            glowPoints = new List<TileVisuals>();

            for (int y = 0; y < newY; y++) {
                for (int x = 0; x < newX; x++) {
                    if (x < size.x && y < size.y)
                        tiles[x + y * newX] = validTiles[x + y * size.x];
                }
            }

            size = new TileVisuals(newX, newY);
            validTiles = tiles;
        }
    }
    #endregion

    #region InstancingMethods

    #region Callback
    /// <summary>
    /// LockAll with its default true argument returns early for non-lockable layouts, so only
    /// lockable layouts end up locked after completion.
    /// </summary>
    private void LayoutCompleted() {
        InvokeComplete(true);
        LockAll();
    }

    private void LayoutFailed() {
        InvokeFail(true);
        if (CurrentLayout.lockable)
            LockAll();
    }
    #endregion


    #region AnimationMethods
    // Incase we don't want to instantiate the prefab stepTilePrefab to reduce load
    // times, we can glow through all of the tiles on the hierarchy to achieve the same
    // effect
    public IEnumerator GlowRoutine(Color? color, float t, float initialWait = 0) {
        // Glows each path cell t seconds after the previous one, indexing stepTileInstances with
        // the same row-major formula the layout uses, so the tiles must already be built.
        yield return new WaitForSeconds(initialWait);

        TileLayout current = savedLayouts[CurrentlySelectedLayout];
        int rows = current.size.x;

        for (int i = 0; i < current.glowPoints.Count; i++) {
            TileLayout.TileVisuals visuals = current.glowPoints[i];
            int index = visuals.x + visuals.y * rows;


            stepTileInstances[index].SetGlow(color);
            yield return new WaitForSeconds(t);
        }
    }
    #endregion

    #region IOMethods
    /// <summary>
    /// Last values sent to onComplete and onFailure; Propagate resends them and GetState saves
    /// them.
    /// </summary>
    private bool isCompleted;
    private bool isFailed;

    /// <summary>
    /// Sending true also sends false on the failure side. That inner call passes false, so it does
    /// not call back here, and the two cannot loop.
    /// </summary>
    private void InvokeComplete(bool value) {
        isCompleted = value;
        onComplete.Invoke(this, isCompleted);

        // You can't be both completed and failed at the same time
        if (isCompleted)
            InvokeFail(false);
    }

    private void InvokeFail(bool value) {
        isFailed = value;
        onFailure.Invoke(this, isFailed);

        // You can't be both completed and failed at the same time
        if (isFailed)
            InvokeComplete(false);
    }

    // Method used to tell us to glow through the tiles in our grid
    public void ShowPath(bool active) {
        // Building here makes sure stepTileInstances matches the current layout before it is
        // indexed below.
        if (!layoutDeployed)
            BuildTiles();

        // Hiding the path also unlocks the grid.
        if (!active)
            LockAll(false);

        TileLayout current = savedLayouts[CurrentlySelectedLayout];
        int rows = current.size.x;

        Color? c = pathColor;
        for (int i = 0; i < current.glowPoints.Count; i++) {
            TileLayout.TileVisuals visuals = current.glowPoints[i];
            int index = visuals.x + visuals.y * rows;


            // Each cell's glow starts i * timeBetweenGlow later; with 0.4 the fourth cell (i = 3)
            // starts at 1.2 seconds.
            if (active)
                stepTileInstances[index].SetGlow(c, i * timeBetweenGlow);
            else
                stepTileInstances[index].StopAllGlow();
        }

    }
    #endregion

    #region WaveAnimation
    /// <summary>
    /// AppearPinged casts a float to this enum, so values outside None..Right can reach MakeWave.
    /// </summary>
    public enum Direction {
        None = 0,
        Up,
        Down,
        Left,
        Right,
    }

    /// <summary>
    /// Builds the delay for each cell from its distance to the edge the wave starts from, then
    /// hands the cell to the private overload.
    /// </summary>
    public void MakeWave(Direction dir = Direction.Right) {
        if (!layoutDeployed)
            BuildTiles();

        TileLayout current = savedLayouts[CurrentlySelectedLayout];

        int rows = current.size.x;
        int cols = current.size.y;

        Color? c = waveColor;
        // Only a cast value above Right (4) reaches this, such as a float ping of 7; that wave is
        // black and, through the default case, has no spatial delay.
        if (dir > Direction.Right)
            c = Color.black;

        for (int y = 0; y < cols; y++) {
            for (int x = 0; x < rows; x++) {
                int index = x + y * rows;

                // Up counts down from cols, so row 0 is reached last; Left does the same for
                // columns. None and out-of-range values all start together.
                switch (dir) {
                    case Direction.Up:
                        MakeWave(index, c, cols - y);
                        break;
                    case Direction.Down:
                        MakeWave(index, c, y);
                        break;
                    case Direction.Left:
                        MakeWave(index, c, rows - x);
                        break;
                    case Direction.Right:
                        MakeWave(index, c, x);
                        break;
                    default:
                        MakeWave(index, c, 0);
                        break;
                }
            }
        }
    }

    private void MakeWave(int index, Color? color, int delay) {
        // Start time is the step delay times the distance plus a random jitter in ±waveRandomness.
        // With 0.1 and 0.2, column 3 of a Right wave starts between 0.1 and 0.5 seconds.
        float hold = Random.Range(-waveRandomness, waveRandomness) + wavetimeBetweenGlow * delay;
        stepTileInstances[index].SetWave(hold, waveHoldTime, color);
    }
    #endregion
    #endregion

    #region MonoMethods
    protected override void Start() {
        base.Start();

        // Registration comes after base.Start so the base setup has already run.
        ActivatableManager.RegisterSender(this);
    }

    /// <summary>
    /// Resends the base class's tile events first, then this controller's failure and completion
    /// states.
    /// </summary>
    public override void Propagate() {
        base.Propagate();
        onFailure.Propagate(this, isFailed);
        onComplete.Propagate(this, isCompleted);
    }
    #endregion

    #region InstantiationMethods
    #region Placement
    [ContextMenu("PlaceHierarchyTiles")]
    public void GetHierarchyTiles() {
        // In instantiate mode the pooled array is left alone, so this only refreshes the
        // child-tile list.
        if (!instantiateTiles)
            stepTileInstances = GetComponentsInChildren<PatternStepTile>();
    }

    [ContextMenu("PlaceHierarchyTiles")]
    public void PlaceHierarchyTiles() {
        GetHierarchyTiles();
        TileLayout selected = savedLayouts[CurrentlySelectedLayout];

        int rows = selected.size.x;
        int cols = selected.size.y;

        // Child tiles are placed by array order, so the order of the children decides which grid
        // cell each one fills.
        if (stepTileInstances.Length != (cols * rows)) {
            Debug.LogError(string.Format("Amount of tiles are inconsistent with current layout. You need {0}", cols * rows));
            return;
        }

        for (int y = 0; y < cols; y++) {
            for (int x = 0; x < rows; x++) {
                int index = x + y * rows;
                Vector3 pos = selected.GetPosition(x, y) * tileOffset;
                stepTileInstances[index].transform.position = transform.position + pos;
            }
        }
    }
    #endregion

    #region Allocation
    /// <summary>
    /// Writes the field rather than the property, so clearing the count never triggers completion.
    /// </summary>
    private void ClearTiles() {
        successCount = 0;

        // Don't want to be able to activate while we are deleting the tiles
        StopAllCoroutines();

        // Only pooled tiles are freed; child tiles stay in the hierarchy and are set up again by
        // BuildTiles.
        if (instantiateTiles) {
            for (int i = 0; i < stepTileInstances.Length; i++) {
                PoolManager.Free(stepTileInstances[i]);
            }
            stepTileInstances = new PatternStepTile[0];
        }
        layoutDeployed = false;
    }

    private void GetChildTile(int x, int y) {

    }

    /// <summary>
    /// Runs only in play mode and only for an index below the list size; the scene-view preview is
    /// drawn by OnDrawGizmos instead.
    /// </summary>
    public void BuildTiles() {
        if (Application.isPlaying) {
            if (currentlySelectedLayout < savedLayouts.Count) {
                ClearTiles();

                if (savedLayouts != null) {
                    TileLayout selected = savedLayouts[CurrentlySelectedLayout];

                    int rows = selected.size.x;
                    int cols = selected.size.y;

                    // The pooled array is sized from the cell array, so the count check below
                    // compares it against size.x * size.y.
                    if (instantiateTiles)
                        stepTileInstances = new PatternStepTile[selected.validTiles.Length];

                    // On a mismatch the grid is left cleared with layoutDeployed false, so the
                    // next LockAll, ShowPath or MakeWave will try to build again.
                    if (stepTileInstances.Length != (cols * rows)) {
                        Debug.LogError("Amount of tiles are inconsistent with current layout");
                        return;
                    }
                    successTarget = 0;

                    for (int y = 0; y < cols; y++) {
                        for (int x = 0; x < rows; x++) {
                            int index = x + y * rows;
                            Vector3 pos = selected.GetPosition(x, y) * tileOffset;

                            PatternStepTile stepTile = null;
                            if (instantiateTiles) {
                                stepTile = PoolManager.Allocate(tilePrefab, transform.position + pos);
                                stepTileInstances[index] = stepTile;
                            }

                            TileLayout.TileType type = selected.TileLookup(x, y);
                            stepTileInstances[index].SetUp(this, type, PatternStepTile.TileState.Up, tileDownColor);

                            // Counts cells with the player bit, the box bit or both. For types [1,
                            // 0, 4, 3] the target is 2, since NonExistant (4) alone shares no bit
                            // with PlayerBoxValid.
                            if ((type & TileLayout.TileType.PlayerBoxValid) != 0)
                                successTarget++;
                        }
                    }

                    layoutDeployed = true;
                }
                // Runs after layoutDeployed is set, so the LockAll override does not call back
                // into BuildTiles, and it leaves the new grid unlocked.
                LockAll(false);
            }
        }
        
    }
    #endregion

    /// <summary>
    /// Each collider's GameObject may hold one tile at a time. It returns true when a free collider
    /// enters or when a collider leaves the tile it holds; any other enter or leave returns false
    /// and changes nothing.
    /// </summary>
    public override bool OccupyTile(PatternStepTile tile, bool entering, Collider col) {
        PatternStepTile found = null;
        // Each collider can hold one tile at a time. It is freed only when it leaves the tile that
        // it currently holds.
        usedTiles.TryGetValue(col.gameObject, out found);

        if (entering) {
            if (found == null) {
                usedTiles[col.gameObject] = tile;
                return true;
            }
        }

        else {
            if (found == tile) {
                return (usedTiles.Remove(col.gameObject));
            }
        }

        return false;
    }

    /// <summary>
    /// Locking a non-lockable layout is skipped, but unlocking always reaches the base class, which
    /// also resets successCount to 0.
    /// </summary>
    public override void LockAll(bool state = true) {
        if (!layoutDeployed)
            BuildTiles();

        if (!CurrentLayout.lockable & state)
            return;

        base.LockAll(state);
    }

    /// <summary>
    /// Only moves to Down are judged; any other target state returns false without touching the
    /// count.
    /// </summary>
    public override bool OnTileChangeAttempt(PatternStepTile tile, PatternStepTile.TileState lastState, PatternStepTile.TileState newState) {
        if (newState == PatternStepTile.TileState.Down) {

            // A valid step must land on a tile that is up, not highlighted and not Invalid. The
            // increment goes through the property, so the step that reaches successTarget fires
            // completion before the activation event.
            if (!tile.isHighlighted && lastState == PatternStepTile.TileState.Up && tile.type != PatternStepTileController.TileLayout.TileType.Invalid) {
                SuccessCount++;
                InvokeTileActivated(true);
                return true;
            }
            else
            {
                // A rejected step lowers the count. In a lockable layout the count is then reset
                // to 0, failure fires, the layout locks and the tile flashes failColor.
                SuccessCount--;
                if (CurrentLayout.lockable)
                {
                    SuccessCount = 0;
                    LayoutFailed();
                    tile.SetGlow(failColor, false);
                }
                InvokeTileDeactivated(true);
            }
        }
      
        return false;
    }
    #endregion

    #region UnityEditorMethods
    /// <summary>
    /// Previews the selected layout in the editor only. It needs a prefab assigned, and it still
    /// loads the layouts when the list is read.
    /// </summary>
    private void OnDrawGizmos() {
        if (!Application.isPlaying) {
            if (savedLayouts != null && CurrentlySelectedLayout < savedLayouts.Count) {
                if (tilePrefab == null) {
                    return;
                }
                TileLayout selected = savedLayouts[CurrentlySelectedLayout];

                int rows = selected.size.x;
                int cols = selected.size.y;

                for (int y = 0; y < cols; y++) {
                    for (int x = 0; x < rows; x++) {
                        // NonExistant cells get no sphere; any other type, including combined
                        // ones, is drawn.
                        if (selected.TileLookup(x, y) != TileLayout.TileType.NonExistant) {
                            Vector3 pos = selected.GetPosition(x, y) * tileOffset;
                            // Multiplying a Color scales alpha too, so PlayerValid becomes (2,
                            // 0.2, 0.2, 2) and then alpha 0.2.
                            Color c = selected.GetTileColor(x, y) * 2;
                            c.a *= 0.1f;
                            Gizmos.color = c;
                            Gizmos.DrawSphere(transform.position + pos, 1);
                        }
                    }
                }
            }

        }

        // The controller's own position is always marked, in play mode as well.
        Gizmos.color = new Color(0, 2, 2, 0.8f);
        Gizmos.DrawSphere(transform.position, 0.5f);
    }
    #endregion

    #region PingableStuff
    /// <summary>
    /// Accepts the five parameter types that AppearPinged handles and calls BasePing, which goes
    /// straight to the PingableStateBehaviour handler and skips the base class's Bool-only filter.
    /// </summary>
    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index) {
        switch (parameter.parameterType) {
            case PingParameterType.Bool:
            case PingParameterType.Int:
            case PingParameterType.Reset:
            case PingParameterType.Float:
            case PingParameterType.BoolExtra1:
                base.BasePing(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter) {
        switch (parameter.parameterType) {
            case PingParameterType.Bool:
                LockAll(parameter.boolParameter);
                break;
            // Lock then unlock. On a non-lockable layout the lock is skipped, so this only unlocks
            // and resets the count.
            case PingParameterType.Reset:
                LockAll();
                LockAll(false);
                break;
            case PingParameterType.Int:
                // Indices at or past the end are logged and skipped without rebuilding; negative
                // ones pass this check and are clamped to 0 by the property.
                if (parameter.intParameter >= savedLayouts.Count) {
                    Debug.LogError(string.Format("The tile-layout number {0} is out of range", parameter.intParameter));
                    break;
                }
                else
                    CurrentlySelectedLayout = parameter.intParameter;
                BuildTiles();
                break;
            case PingParameterType.Float:
                // The float is truncated through int, so 2.7 becomes 2 (Down).
                MakeWave((Direction)(int)parameter.floatParameter);
                break;
            case PingParameterType.BoolExtra1:
                ShowPath(parameter.boolParameterExtra1);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    /// <summary>
    /// Adds the completion and failure receivers to the base class's receivers.
    /// </summary>
    public override IEnumerable<IActivationNode> Receivers => base.Receivers
                .Concat(onComplete.Receivers)
                .Concat(onFailure.Receivers);
    #endregion

    #region StateMethods
    /// <summary>
    /// Reads must follow GetState's write order: base state, three packed bools, then, only if a
    /// layout was deployed, the layout index, the count and each tile.
    /// </summary>
    public override void SetState(ZaldeLix.State.IReader reader) {
        base.SetState(reader);
        // Clears the current tiles first, so pooled tiles from before the load are freed.
        ClearTiles();
        var boolReader = new ZaldeLix.State.BooleanReader(reader);
        layoutDeployed = boolReader.Read();

        isCompleted = boolReader.Read();
        isFailed = boolReader.Read();

        if (layoutDeployed) {
            CurrentlySelectedLayout = reader.ReadInt32();
            BuildTiles();
            // Restored through the property after BuildTiles has reset it, so a saved count equal
            // to successTarget calls LayoutCompleted again.
            SuccessCount = reader.ReadInt32();

            TileLayout selected = savedLayouts[CurrentlySelectedLayout];

            int rows = selected.size.x;
            int cols = selected.size.y;

            // Tiles are read in row-major order, matching GetState.
            for (int y = 0; y < cols; y++) {
                for (int x = 0; x < rows; x++) {
                    int index = x + y * rows;
                    stepTileInstances[index].SetState(reader);
                }
            }
        }
    }
    /// <summary>
    /// Writes the data that SetState reads, in the same order.
    /// </summary>
    public override void GetState(ZaldeLix.State.IWriter writer) {
        base.GetState(writer);
        var boolWriter = new ZaldeLix.State.BooleanWriter(writer);
        boolWriter.Write(layoutDeployed);

        boolWriter.Write(isCompleted);
        boolWriter.Write(isFailed);

        // The bools are closed off before the plain ints and tile states are written.
        boolWriter.Close();
        if (layoutDeployed) {
            writer.Write(CurrentlySelectedLayout);
            writer.Write(SuccessCount);

            TileLayout selected = savedLayouts[CurrentlySelectedLayout];

            int rows = selected.size.x;
            int cols = selected.size.y;

            for (int y = 0; y < cols; y++) {
                for (int x = 0; x < rows; x++) {
                    int index = x + y * rows;
                    stepTileInstances[index].GetState(writer);
                }
            }
        }
    }
    #endregion
}
