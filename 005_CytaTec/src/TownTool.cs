/*
 * Builds a grid of cube tiles under this object and lets the user paint each tile with a map level
 * chosen from on-screen buttons. Painted levels are kept in a dictionary keyed by tile name. Each
 * frame, mouse input drives a small state machine: once a level is chosen, hovering previews its
 * colour on the cube under the cursor, and holding the left button records it. Save writes every
 * grid cell with its level to a tab-separated text file. Load empties the grid and recolours tiles
 * from the TileMap resource. The six-digit row-column name ties together the cubes, the dictionary
 * keys and the file lines.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using System.Text;

/// <summary>
/// Level stored for one painted tile: 0 to 6 come from the Lv1 to Lv7 buttons, and MAX_MAP_LV marks
/// a road tile.
/// </summary>
public struct stTownTileInfo
{
    public stTownTileInfo(int openLevel)
    {
        this.openLevel = openLevel;
    }
    public int openLevel;        //在这个城市地图层，需要开启等级
};


public class TownTool : MonoBehaviour
{
    #region
    public enum State
    {
        None = 0,
        Select,
        Drag,
        End,
    }
    #endregion

    /// <summary>
    /// Used as the road level and as an index into _color, so it must stay below that array's
    /// length of ten.
    /// </summary>
    private const int MAX_MAP_LV = 7;
    public int Width = 14;
    public int Height = 14;
    private float Colum = 1f;
    /// <summary>
    /// Last object coloured by UpdateSelect, kept so its own colour can be restored when the cursor
    /// moves to another object.
    /// </summary>
    GameObject _goTemp = null;
    private State _nowState = State.None;

    /// <summary>
    /// -1 means no level has been chosen yet, and UpdateKeyInput ignores the mouse until a button
    /// sets it.
    /// </summary>
    private int _nowLevel = -1;
    /// <summary>
    /// Unpainted tiles have no entry here.
    /// </summary>
    private Dictionary<string, stTownTileInfo> _dic = new Dictionary<string, stTownTileInfo>();
    // Use this for initialization
    void Start()
    {
        _nowLevel = -1;
        this._nowState = State.None;
        this.Init();
    }

    /// <summary>
    /// Indexed by level: entries 0 to 6 serve Lv1 to Lv7 and entry 7 serves road, while tiles
    /// without an entry are shown white.
    /// </summary>
    private Color[] _color =
    { 
        new Color(0, 0, 0xCD / 255f),   //MediumBlue
        new Color(0xDC/255f, 0x14/255f, 0x3C/255f), //Crimson
        new Color(1, 0xB6 / 255f, 0xC1 / 255f),   //Light Pink
        new Color(0x4B/255f, 0,0x82/255f),   //lndigo
        new Color(0xD2/255f, 0x69/255f, 0x1E/255f), //Chocolate
        new Color(0x99/255f, 0x32/255f, 0xCC/255f), //Dark orchid
        new Color(1, 0xC0/255f, 0xCB/255f),   //Pink
        new Color(1, 0x45/255f, 0),   //OrangeRed
        new Color(1,1,0),        //Yellow
         new Color(1,1,0),        //Yellow
    };

    private void Init()
    {
        this.InitCreateCube();
    }

    private void InitCreateCube()
    {
        // One cube acts as a template that each AddChild call copies into a child, and the
        // template is destroyed once the loops finish.
        GameObject _clone = GameObject.CreatePrimitive(PrimitiveType.Cube);
        float HalfColum = Width / 2f * this.Colum;
        float HalfRow = Height / 2f * this.Colum;
        GameObject _goTemp = null;
        for (int i = 0; i < this.Height; i++)
        {
            for (int j = 0; j < this.Width; j++)
            {
                _goTemp = NGUITools.AddChild(this.gameObject, _clone);
                // Centres the grid on the parent: with Width 14 and Colum 1, HalfColum is 7, so
                // column 0 sits at x -7 and column 13 at x 6, and rows run from z 7 down to z -6.
                _goTemp.transform.localPosition = new Vector3(j * Colum - HalfColum, 0, -i * Colum + HalfRow);
                // Row 3, column 12 becomes 003012, and Save, Load and the dictionary all depend on
                // this exact format.
                _goTemp.name = string.Format("{0:000}{1:000}", i, j);
            }
        }
        GameObject.Destroy(_clone);
    }

    private void Clear()
    {
        Transform _goTemp = null;
        foreach (KeyValuePair<string, stTownTileInfo> kv in this._dic)
        {
            // FindChild returns null when no child has that name, so the catch logs the failure
            // and the loop goes on to the next key.
            _goTemp = gameObject.transform.FindChild(kv.Key);
            try
            {
                _goTemp.GetComponent<Renderer>().material.color = Color.white;
            }
            catch
            {
                Debug.LogError("ASdfasdfasdf");
            }
        }
        this._dic.Clear();
    }

    void OnGUI()
    {
        if (GUI.Button(new Rect(10, 70, 50, 50), string.Format("Clear")))
        {
            this.Clear();
        }

        if (GUI.Button(new Rect(10, 130, 50, 50), string.Format("Road")))
        {
            this._nowLevel = MAX_MAP_LV;
            this._nowState = State.Select;
        }

        for (int i = 0; i < MAX_MAP_LV; ++i)
        { 
            if(GUI.Button(new Rect(10,190 + i * 60,50,50), string.Format("Lv{0}", (i + 1))))
            {
                this._nowLevel = i;
                this._nowState = State.Select;
            }
        }


        if (GUI.Button(new Rect(1024, 70, 50, 50), string.Format("Save")))
        {
            this.Save();
        }

        if (GUI.Button(new Rect(1024, 130, 50, 50), string.Format("Load")))
        {
            // Load uses Add, so the dictionary is emptied first to avoid duplicate-key exceptions.
            this.Clear();
            this.Load();
        }

        _toolbarInt = GUI.Toolbar (new Rect (25, 25, 500, 30), _toolbarInt, _toolbarStrings);
    }

	private string[] _toolbarStrings = {"Goldmine", "HeroArena", "HeroLeague", "MeerWorld", "PratoStore"};
    private int _toolbarInt = 0;

    private void Save()
    {
        string _strLine = string.Empty;
        // Written under the project's data folder, and Load later reads the same file through
        // Resources.Load as TileMap.
        string _filepath = Application.dataPath + "/GOR/Resources/TileMap.txt";
        FileStream _fStream = File.Create(_filepath);
        StreamWriter _stWriter = new StreamWriter(_fStream, Encoding.UTF8);
        int _openLevel = 0;
        string _strPath = string.Empty;
        for (int i = 0; i < Height; i++)
        {
            for (int j = 0; j < Width; j++)
            {
                _strPath = string.Format("{0:000}{1:000}", i, j);
                if (this._dic.ContainsKey(_strPath))
                {
                    _openLevel = this._dic[_strPath].openLevel;
                }
                else
                {
                    _openLevel = -1;
                }
                // Unpainted tiles and road tiles are both written as -1, so a line reads like
                // 003012, a tab, then -1.
                if (_openLevel == MAX_MAP_LV)
                    _openLevel = -1;
                _strLine = string.Format("{0}\t{1}", _strPath, _openLevel);
                _stWriter.WriteLine(_strLine);
            }
        }
        _stWriter.Close();
    }

    private void Load()
    {
        TextAsset textAsset = UnityEngine.Resources.Load("TileMap") as TextAsset;
        string[] lineStr = textAsset.text.Split('\n');
        foreach (string line in lineStr)
        {
            if (line.Equals(string.Empty))
                continue;

            // A non-empty line without a tab leaves only one element, and ss[1] then throws.
            var ss = line.Split('\t');
            if (ss.Length == 0)
                continue;

            int openLevel = Convert.ToInt32(ss[1]);
            // -1 is read back as road, so after Load every cell listed in the file has a road
            // entry, including cells saved unpainted.
            if (openLevel == -1)
                openLevel = MAX_MAP_LV;

            this._dic.Add(ss[0], new stTownTileInfo(openLevel));

            // A name with no matching child is logged and skipped, but its entry has already been
            // added to the dictionary.
            Transform trans = this.gameObject.transform.FindChild(ss[0]);
            if (trans == null)
            {
                Debug.LogError ("Error!");
                continue;
            }
            trans.GetComponent<Renderer>().material.color = this._color[openLevel];
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Input is read before the state is acted on, so a press changes behaviour in the same
        // frame.
        this.UpdateKeyInput();

        this.UpdateState();
    }

    void UpdateKeyInput()
    {
        if (this._nowLevel == -1)
            return;

        // Holding the left button switches from preview to painting, and releasing it returns to
        // preview.
        if (Input.GetKeyDown(KeyCode.Mouse0))
        {
            this._nowState = State.Drag;
        }
        if (Input.GetKeyUp(KeyCode.Mouse0))
        {
            this._nowState = State.Select;
        }
    }

    void UpdateState()
    { 
        switch (this._nowState)
        {
            // None is the state before any level button is pressed, while End has no case and
            // falls through to the error log.
            case State.None:
                return;
            case State.Select:
                this.UpdateSelect();
                break;
            case State.Drag:
                this.UpdateDrag();
                break;
            default:
                Debug.LogError(this._nowState);
                break;
        }
    }

    void UpdateDrag()
    {
        // Reuses UpdateSelect to pick and preview the object, then stores the current level under
        // its name, replacing any earlier level.
        GameObject pick = this.UpdateSelect();
        if (pick == null)
        {
            return;
        }
        pick.GetComponent<Renderer>().material.color = this._color[this._nowLevel];

        if (this._dic.ContainsKey(pick.name))
        {
            this._dic[pick.name] = new stTownTileInfo(this._nowLevel);
        }
        else
        {
            this._dic.Add(pick.name, new stTownTileInfo(this._nowLevel));
        }
    }

    GameObject UpdateSelect()
    {
        // When nothing is hit, this returns null and leaves the previously hovered object coloured
        // as it was.
        GameObject go = this.GetPickGo();
        if (go == null)
        {
            return null;
        }
        go.GetComponent<Renderer>().material.color = _color[this._nowLevel];
        // When the cursor reaches a different object, the old one gets back its stored level
        // colour, or white if it was never painted.
        if (_goTemp != null && _goTemp != go)
        {
            if (this._dic.ContainsKey(_goTemp.name))
            {
                _goTemp.GetComponent<Renderer>().material.color = _color[this._dic[_goTemp.name].openLevel];
            }
            else
            {
                _goTemp.GetComponent<Renderer>().material.color = Color.white;
            }
        }
        _goTemp = go;
        return go;
    }

    public GameObject GetPickGo()
    {
        if (Camera.main)
        {
            RaycastHit hit;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // Returns null when there is no main camera or nothing is hit within 1000 units.
            if (Physics.Raycast(ray, out hit, 1000))
            {
                return hit.collider.gameObject;
            }
        }

        return null;
    }
}
