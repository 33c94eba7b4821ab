/*
 * Reads and writes camera animation files as JSON text under a relative "CameraAnims" folder, and
 * keeps PNG thumbnails of their snapshots. Load picks the text from Unity Resources or from disk,
 * turns it into a key/value dictionary, and then fills snapshots first and timelines second, since
 * timeline nodes point to snapshots by id. Save builds the same dictionary shape from a
 * CameraAnimFile, so the keys and the "(x,y,z)" vector strings match what Load reads back.
 * Thumbnails go through a static texture cache keyed by file name and snapshot id. A lazily
 * created singleton component owns that cache and destroys its textures when it goes away.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// CameraAnimFile 관련 파일 입출력 작업, 파싱, 변환 등 유틸리티 클래스
/// </summary>
public class CameraAnimFileManager : MonoBehaviour
{
    #region public : 싱글톤 관련 구현 부분
    /// <summary>
    /// Backing field for the singleton. It is set by the sharedInstance getter or by Start, and
    /// cleared in OnDestroy by the instance that owns it.
    /// </summary>
    public static CameraAnimFileManager _sharedInstance = null;
    public static CameraAnimFileManager sharedInstance
    {
        // On first access this finds an existing component in the scene, or creates one on a new
        // GameObject kept across scene loads. Later calls return the cached reference.
        get
        {
            if ( _sharedInstance == null )
            {
                _sharedInstance = FindObjectOfType<CameraAnimFileManager>();
                if ( _sharedInstance == null )
                {
                    var go = new GameObject( "CameraAnimFileManager" );
                    DontDestroyOnLoad( go );
                    _sharedInstance = go.AddComponent<CameraAnimFileManager>();
                }
            }
            return _sharedInstance;
        }
    }
    #endregion

    #region private : 스냅샷 썸네일 캐싱을 위한 딕셔너리 구현 부분
    /// <summary>
    /// Static, so the cache outlives any one component and is shared by every caller of the static
    /// methods. Keys look like "intro_0007" for file "intro" and snapshot id 7.
    /// </summary>
    static Dictionary<string, Texture2D> _cachedSnapshotThumbnailDict = new Dictionary<string, Texture2D>();
    #endregion

    #region MonoBehaviour : 라이프사이클 구현 부분
    void Start()
    {
        // A component placed in a scene claims the singleton slot if it is still empty. Any later
        // duplicate destroys its own GameObject, so only one instance remains.
        if ( _sharedInstance == null )
        {
            _sharedInstance = this;
        }
        else if ( _sharedInstance != this )
        {
            Destroy( this.gameObject );
        }
    }

    void OnDestroy()
    {
        // Only the owning instance releases the cached textures, so destroying a duplicate leaves
        // the shared cache alone. The dictionary entries themselves stay in place after their
        // textures are destroyed.
        if ( _sharedInstance == this )
        {
            foreach ( string key in _cachedSnapshotThumbnailDict.Keys )
            {
                Texture2D thumbTex = _cachedSnapshotThumbnailDict[key];
                if ( thumbTex != null )
                {
                    Destroy( thumbTex );
                }
            }
            _sharedInstance = null;
        }
    }
    #endregion

	#region public : 데이터 로딩, 저장 구현 부분
	/// <summary>
    /// camera animation에 대한 파일 데이터를 로드합니다. 확장자는 .txt 에 대한 스트링을 제외한 파일 이름만 입력해주세요.
    /// 파일의 내부 데이터는 Json 형태로 저장됩니다.
    /// </summary>
    public static CameraAnimFile Load( string fileName, CameraAnimFile.Directory directory )
    {
        // Stays null on every failure path, so callers get null rather than an exception.
        CameraAnimFile animFile = null;
        try
        {
            string filePath = fileName;
            // A name that already starts with "CameraAnims/" is used as given. Otherwise "intro"
            // becomes "CameraAnims/intro.txt". The path is relative, so it resolves against the
            // process working directory.
            if ( !fileName.StartsWith( "CameraAnims/" ) )
            {
                filePath = string.Format( "CameraAnims/{0}.txt", fileName );
            }

            string json = "{}"; // 일단 빈 상태로 초기화
            // Resources.Load takes a path without an extension, so the last four characters are
            // cut off. For example, "CameraAnims/intro.txt" becomes "CameraAnims/intro". This
            // relies on the path ending in a four-character extension such as ".txt".
            if ( directory == CameraAnimFile.Directory.Resources )
            {
                // 리소스로 로딩하려면, 확장자는 미리 제거해둬야합니다.
                filePath = filePath.Substring( 0, filePath.Length - 4 );
                
                TextAsset resTextFile = Resources.Load<TextAsset>( filePath );
                if ( resTextFile != null )
                {
                    json = resTextFile.text;
                }
                else
                {
                    // A missing asset is turned into an exception so it takes the same logging and
                    // null-return path as a parse failure. It is caught by the general handler
                    // below, not the IOException one.
                    throw new NullReferenceException( string.Format( "{0} doesn't exist in resources.", filePath ) );
                }
            }
            else
            {
                json = File.ReadAllText( filePath );
            }
            // Newtonsoft hands back nested arrays as JArray values inside the dictionary, which is
            // why the parsers cast with "as JArray".
            var dictData = JsonConvert.DeserializeObject<Dictionary<string, object>>( json );

            var snapshots = new List<CameraAnimSnapshot>();
            var timelines = new List<CameraAnimTimeline>();
            // The order matters: _ParseTimelines looks up snapshot ids in the list this call
            // fills.
            _ParseSnapshots( dictData, snapshots );
            _ParseTimelines( dictData, snapshots, timelines );
            animFile = new CameraAnimFile( fileName, directory, snapshots, timelines );
        }
        catch ( IOException ioError )
        {
            // IOException covers a missing or unreadable disk file. Anything else, including bad
            // JSON, falls to the next handler.
            Debug.LogWarning( string.Format( "CameraAnimFileManager.Load({0}) : Couldn't open a file.", fileName ) );
            Debug.LogException( ioError );
        }
        catch ( Exception unknownError )
        {
            Debug.LogWarning( string.Format( "CameraAnimFileManager.Load({0}) : Failed to parse a file. Maybe invalid json format.", fileName ) );
            Debug.LogException( unknownError );
        }
        return animFile;
    }

    /// <summary>
    /// Json Dictionary에 있는 스냅샷 정보를 파싱하여, 스냅샷 리스트 목록을 채웁니다.
    /// </summary>
    static void _ParseSnapshots( Dictionary<string, object> dict, List<CameraAnimSnapshot> snapshots )
    {
        // A missing, null or non-array "snapshots" entry leaves the list empty without raising an
        // error.
        if ( dict.ContainsKey( "snapshots" ) && dict[ "snapshots" ] != null )
        {
            JArray snapshotArray = dict[ "snapshots" ] as JArray;
            if ( snapshotArray != null )
            {
                string[] separator = new string[] { "," };
                for ( int i = 0, count = snapshotArray.Count; i < count; ++i )
                {
                    JToken jsonToken = snapshotArray[ i ];
                    var snapshot = jsonToken.ToObject<Dictionary<string, object>>();
                    if ( snapshot != null )
                    {
                        // An id that is missing or not a number becomes 0. That means several
                        // snapshots can share id 0.
                        int id = 0;
                        string name = string.Empty;
                        if ( snapshot.ContainsKey( "id" ) && snapshot[ "id" ] != null )
                        {
                            int.TryParse( snapshot[ "id" ].ToString(), out id );
                        }
                        if ( snapshot.ContainsKey( "name" ) && snapshot[ "name" ] != null )
                        {
                            name = snapshot[ "name" ].ToString();
                        }
                        var newSnapshot = new CameraAnimSnapshot( id, name );

                        {   // 글로벌 트랜스폼
                            if ( snapshot.ContainsKey( "pos" ) && snapshot[ "pos" ] != null )
                            {
                                // A vector is stored as "(1.5,2,3)". Stripping the parentheses and
                                // splitting on commas gives "1.5", "2" and "3". If there are fewer
                                // than three values, the remaining components keep whatever the
                                // constructor set. A value that does not parse sets its component
                                // to 0, because TryParse writes 0 on failure.
                                string letters = snapshot[ "pos" ].ToString().Replace( "(", string.Empty ).Replace( ")", string.Empty );
                                string[] values = letters.Split( separator, StringSplitOptions.RemoveEmptyEntries );
                                // Parsing here and formatting in Save both use the invariant
                                // culture, so the "," separator round-trips under any
                                // current culture.
                                if ( values.Length > 0 )  float.TryParse( values[ 0 ].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out newSnapshot.position.x );
                                if ( values.Length > 1 )  float.TryParse( values[ 1 ].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out newSnapshot.position.y );
                                if ( values.Length > 2 )  float.TryParse( values[ 2 ].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out newSnapshot.position.z );
                            }
                            // Same "(x,y,z)" format and rules as "pos", applied to the local
                            // position.
                            if ( snapshot.ContainsKey( "local_pos" ) && snapshot[ "local_pos" ] != null )
                            {
                                string letters = snapshot[ "local_pos" ].ToString().Replace( "(", string.Empty ).Replace( ")", string.Empty );
                                string[] values = letters.Split( separator, StringSplitOptions.RemoveEmptyEntries );
                                if ( values.Length > 0 )  float.TryParse( values[ 0 ].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out newSnapshot.localPosition.x );
                                if ( values.Length > 1 )  float.TryParse( values[ 1 ].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out newSnapshot.localPosition.y );
                                if ( values.Length > 2 )  float.TryParse( values[ 2 ].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out newSnapshot.localPosition.z );
                            }
                            // The angles use the same three-value string format as the positions.
                            if ( snapshot.ContainsKey( "angle" ) && snapshot[ "angle" ] != null )
                            {
                                string letters = snapshot[ "angle" ].ToString().Replace( "(", string.Empty ).Replace( ")", string.Empty );
                                string[] values = letters.Split( separator, StringSplitOptions.RemoveEmptyEntries );
                                if ( values.Length > 0 )  float.TryParse( values[ 0 ].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out newSnapshot.angles.x );
                                if ( values.Length > 1 )  float.TryParse( values[ 1 ].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out newSnapshot.angles.y );
                                if ( values.Length > 2 )  float.TryParse( values[ 2 ].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out newSnapshot.angles.z );
                            }
                            if ( snapshot.ContainsKey( "local_angle" ) && snapshot[ "local_angle" ] != null )
                            {
                                string letters = snapshot[ "local_angle" ].ToString().Replace( "(", string.Empty ).Replace( ")", string.Empty );
                                string[] values = letters.Split( separator, StringSplitOptions.RemoveEmptyEntries );
                                if ( values.Length > 0 )  float.TryParse( values[ 0 ].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out newSnapshot.localAngles.x );
                                if ( values.Length > 1 )  float.TryParse( values[ 1 ].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out newSnapshot.localAngles.y );
                                if ( values.Length > 2 )  float.TryParse( values[ 2 ].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out newSnapshot.localAngles.z );
                            }
                        }

                        // Unlike the vector fields, this parse uses the current culture. Save
                        // writes FOV as a JSON number, not a string.
                        if ( snapshot.ContainsKey( "fov" ) && snapshot[ "fov" ] != null )
                        {
                            float.TryParse( snapshot[ "fov" ].ToString(), out newSnapshot.FOV );
                        }
                        // A snapshot is added even when it has no fields besides id and name.
                        snapshots.Add( newSnapshot );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Json Dictionary에 있는 타임라인 정보를 파싱합니다. 반드시 ParseSnapshots 이후에 호출되어야 합니다.
    /// </summary>
    static void _ParseTimelines( Dictionary<string, object> dict, List<CameraAnimSnapshot> snapshots, List<CameraAnimTimeline> timelines )
    {
        // Built from the already-parsed snapshots. If ids repeat, the indexer keeps the last
        // snapshot with that id, and nodes that refer to the id resolve to it.
        Dictionary<int, CameraAnimSnapshot> snapshotLookup = new Dictionary<int, CameraAnimSnapshot>();
        for ( int i = 0, count = snapshots.Count; i < count; ++i )
        {
            snapshotLookup[ snapshots[ i ].id ] = snapshots[ i ];
        }

        if ( dict.ContainsKey( "timelines" ) && dict[ "timelines" ] != null )
        {
            // A missing or non-array "timelines" entry leaves the list empty.
            JArray snapshotSeqArray = dict[ "timelines" ] as JArray;
            if ( snapshotSeqArray != null )
            {
                for ( int i = 0, count = snapshotSeqArray.Count; i < count; ++i )
                {
                    JToken jsonToken = snapshotSeqArray[ i ];
                    var timelineDict = jsonToken.ToObject<Dictionary<string, object>>();
                    if ( timelineDict != null )
                    {
                        int id = 0;
                        string name = string.Empty;
                        if ( timelineDict.ContainsKey( "id" ) && timelineDict[ "id" ] != null )
                        {
                            int.TryParse( timelineDict[ "id" ].ToString(), out id );
                        }
                        if ( timelineDict.ContainsKey( "name" ) && timelineDict[ "name" ] != null )
                        {
                            name = timelineDict[ "name" ].ToString();
                        }
                        var newTimeline = new CameraAnimTimeline( id, name );

                        if ( timelineDict.ContainsKey( "sequence" ) && timelineDict[ "sequence" ] != null )
                        {
                            // Each entry in the sequence becomes one node, in array order.
                            JArray seqArray = timelineDict[ "sequence" ] as JArray;
                            for ( int j = 0, seqCount = seqArray.Count; j < seqCount; ++ j )
                            {
                                var seqDict = seqArray[ j ].ToObject<Dictionary<string, object>>();
                                if ( seqDict != null )
                                {
                                    // These defaults apply whenever a field is missing or does not
                                    // parse: the node is enabled, lasts 1.0, and uses a linear
                                    // graph.
                                    bool enabled = true;
                                    int snapshotId = 0;
                                    float duration = 1.0f;
                                    CameraAnimGraphType graphType = CameraAnimGraphType.Linear;

                                    // A node is created only when "snapshot" parses as an int and
                                    // matches a loaded snapshot. Entries that fail this test are
                                    // dropped without a warning.
                                    if ( seqDict.ContainsKey( "snapshot" ) && seqDict[ "snapshot" ] != null &&
                                        int.TryParse( seqDict[ "snapshot" ].ToString(), out snapshotId ) &&
                                        snapshotLookup.ContainsKey( snapshotId ) )
                                    {
                                        CameraAnimSnapshot snapshot = snapshotLookup[ snapshotId ];
                                        {
                                            bool parsedEnabled;
                                            if ( seqDict.ContainsKey( "enabled" ) && seqDict[ "enabled" ] != null && bool.TryParse( seqDict[ "enabled" ].ToString(), out parsedEnabled ) )
                                            {
                                                enabled = parsedEnabled;
                                            }
                                            
                                            float parsedDuration;
                                            if ( seqDict.ContainsKey( "duration" ) && seqDict[ "duration" ] != null && float.TryParse( seqDict[ "duration" ].ToString(), out parsedDuration ) )
                                            {
                                                duration = parsedDuration;
                                            }
                                            
                                            if ( seqDict.ContainsKey( "graph_type" ) && seqDict[ "graph_type" ] != null )
                                            {
                                                // Turning the stored text into a graph type is left
                                                // to CameraAnimTimeline, which pairs with
                                                // GetStringFromGraphType in Save.
                                                graphType = CameraAnimTimeline.GetGraphTypeFromString( seqDict[ "graph_type" ].ToString() );
                                            }
                                        }

                                        // The node refers to the same snapshot object that sits in
                                        // the snapshot list, not a copy made here.
                                        CameraAnimTimeline.Node node = newTimeline.AddNode( snapshot );
                                        node.enabled = enabled;
                                        node.duration = duration;
                                        node.graphType = graphType;
                                    }
                                }
                            }
                        }
                        // The timeline is added even if none of its sequence entries produced a
                        // node.
                        timelines.Add( newTimeline );
                    }
                }
            }
        }
    }

    /// <summary>
    /// 해당 카메라 에니메이션 파일을 로컬 폴더에 저장합니다. 이후에 파일 형식은 Json이 될 것 입니다.
    /// </summary>
    public static void Save( CameraAnimFile file )
    {
        // A null file is only logged. Nothing is thrown to the caller.
        if ( file != null )
        {
            // JSON 변환을 위한 데이터 구조체 채우기
            var fileObj = new Dictionary<string, object>();
            var snapshotList = new List<object>();

            for ( int i = 0, count = file.snapshots.Count; i < count; ++ i )
            {
                var snapshot = file.snapshots[ i ];
                var data = new Dictionary<string, object>();
                {
                    data[ "id" ] = snapshot.id;
                    data[ "name" ] = snapshot.name;
                    // Invariant culture keeps "." as the decimal mark, so the commas that separate
                    // values cannot be confused with decimal commas. With a position of (1.5, 2,
                    // 3) this writes "(1.5,2,3)", which _ParseSnapshots splits back into three
                    // values.
                    data[ "pos" ] = string.Format( CultureInfo.InvariantCulture, "({0},{1},{2})", snapshot.position.x, snapshot.position.y, snapshot.position.z );
                    data[ "local_pos" ] = string.Format( CultureInfo.InvariantCulture, "({0},{1},{2})", snapshot.localPosition.x, snapshot.localPosition.y, snapshot.localPosition.z );
                    data[ "angle" ] = string.Format( CultureInfo.InvariantCulture, "({0},{1},{2})", snapshot.angles.x, snapshot.angles.y, snapshot.angles.z );
                    data[ "local_angle" ] = string.Format( CultureInfo.InvariantCulture, "({0},{1},{2})", snapshot.localAngles.x, snapshot.localAngles.y, snapshot.localAngles.z );
                    // FOV is written as a raw number, while the vectors are written as strings.
                    data[ "fov" ] = snapshot.FOV;
                }
                snapshotList.Add( data );
            }
            fileObj[ "snapshots" ] = snapshotList;

            var timelineList = new List<object>();
            for ( int i = 0, countI = file.timelines.Count; i < countI; ++ i )
            {
                var timeline = file.timelines[ i ];
                var data = new Dictionary<string, object>();
                {
                    data[ "id" ] = timeline.id;
                    data[ "name" ] = timeline.name;
                    var sequence = new List<object>();
                    for ( int j = 0, countJ = timeline.nodeCount; j < countJ; ++ j )
                    {
                        var node = timeline.GetNode( j );
                        var sequenceEntry = new Dictionary<string, object>();
                        {
                            // Nodes are saved by snapshot id rather than by value. On load they
                            // are matched again through the id lookup, so snapshot ids need to be
                            // unique for this to round-trip.
                            sequenceEntry[ "snapshot" ] = node.snapshot.id;
                            sequenceEntry[ "enabled" ] = node.enabled;
                            sequenceEntry[ "graph_type" ] = CameraAnimTimeline.GetStringFromGraphType( node.graphType );
                            sequenceEntry[ "duration" ] = node.duration;
                        }
                        sequence.Add( sequenceEntry );
                    }
                    data[ "sequence" ] = sequence;
                }
                timelineList.Add( data );
            }
            fileObj[ "timelines" ] = timelineList;

            try
            {
                // The JSON text is built before the Resources check, so the check happens only
                // after the whole document has been serialized.
                string json = JsonConvert.SerializeObject( fileObj, Formatting.Indented );
                string filePath = file.fileName.StartsWith( "CameraAnims/" ) ? file.fileName : string.Format( "CameraAnims/{0}.txt", file.fileName );

                if ( file.directory == CameraAnimFile.Directory.Resources )
                {
                    // This exception is caught by the general handler below and only logged, so
                    // Save never throws for Resources files.
                    throw new InvalidOperationException( "You can't save animation file in Resources during runtime mode!" );
                }

                // Only the top "CameraAnims" folder is created here.
                if ( !Directory.Exists( "CameraAnims" ) )
                {
                    Directory.CreateDirectory( "CameraAnims" );
                }

                // WriteAllText replaces any existing file at the path completely.
                File.WriteAllText( filePath, json );
                Debug.Log( string.Format( "CameraAnimFileManager.Save({0}) : Success", file.fileName ) );
            }
            catch ( IOException ioErr )
            {
                Debug.LogError( string.Format( "CameraAnimFileManager.Save({0}) : Failed to save a file. IO error.", file.fileName ) );
                Debug.LogException( ioErr );
            }
            catch ( Exception fatalErr )
            {
                Debug.LogError( string.Format( "CameraAnimFileManager.Save({0}) : Failed to save a file. Unknown excpetion.", file.fileName ) );
                Debug.LogException( fatalErr );
            }
        }
        else
        {
            Debug.LogError( "CameraAnimFileManager.Save() : Failed to save the file. file is null." );
        }
    }
    #endregion

    #region public : 스냅샷 썸네일 이미지 취득 부분
    /// <summary>
    /// Returns the cached texture when there is one. Otherwise it loads
    /// "CameraAnims/Thumbnails/&lt;fileName&gt;/&lt;id&gt;.png" from disk, caches it and returns
    /// it. On a read failure it returns null and caches nothing.
    /// </summary>
    public static Texture2D GetThumbnailTexture( string fileName, CameraAnimSnapshot snapshot )
    {
        Texture2D thumb = null;

        // The "0000" format pads the id to four digits, so id 7 gives "intro_0007". The same
        // padding is used in the file name on disk.
        string key = string.Format( "{0}_{1:0000}", fileName, snapshot.id );
        if ( _cachedSnapshotThumbnailDict.ContainsKey( key ) )
        {
            thumb = _cachedSnapshotThumbnailDict[ key ];
        }

        // This check also catches a cached texture that has already been destroyed, because a
        // destroyed Unity object compares equal to null. In that case the file is read again.
        if ( thumb == null )
        {
            string path = string.Format( "CameraAnims/Thumbnails/{0}/{1:0000}.png", fileName, snapshot.id );
            try
            {
                byte[] data = File.ReadAllBytes( path );
                // The 1x1 size is only a starting point. LoadImage resizes the texture to match
                // the decoded PNG.
                thumb = new Texture2D( 1, 1, TextureFormat.ARGB32, true );
                thumb.LoadImage( data );
                thumb.Apply();

                // Caching happens only after a successful read, so a missing file is tried again
                // on the next call.
                _cachedSnapshotThumbnailDict[ key ] = thumb;
            }
            catch ( IOException ioErr )
            {
                Debug.LogWarning( "CameraAnimFileManager.GetThumbnailTexture() : Failed to load image." );
                Debug.LogException( ioErr );
            }
            catch ( Exception unknownErr )
            {
                Debug.LogWarning( "CameraAnimFileManager.GetThumbnailTexture() : Uncaught exception occured." );
                Debug.LogException( unknownErr );
            }
        }
        
        return thumb;
    }

    /// <summary>
    /// Writes the texture as a PNG to the same path that GetThumbnailTexture reads from, and puts
    /// it into the cache. A null texture does nothing.
    /// </summary>
    public static void SetThumbnailTexture( string fileName, CameraAnimSnapshot snapshot, Texture2D tex )
    {
        if ( tex != null )
        {
            string path = string.Format( "CameraAnims/Thumbnails/{0}/{1:0000}.png", fileName, snapshot.id );
            string key = string.Format( "{0}_{1:0000}", fileName, snapshot.id );

            // Encoding happens outside the try block, so an exception from EncodeToPNG reaches the
            // caller instead of being logged.
            byte[] data = tex.EncodeToPNG();
            try
            {
                // Each folder level is created in turn, from the top folder down to the per-file
                // folder.
                if ( !Directory.Exists( "CameraAnims" ) )
                {
                    Directory.CreateDirectory( "CameraAnims" );
                }

                if ( !Directory.Exists( "CameraAnims/Thumbnails" ) )
                {
                    Directory.CreateDirectory( "CameraAnims/Thumbnails" );
                }

                if ( !Directory.Exists( string.Format( "CameraAnims/Thumbnails/{0}", fileName ) ) )
                {
                    Directory.CreateDirectory( string.Format( "CameraAnims/Thumbnails/{0}", fileName ) );
                }

                // Any existing PNG for this snapshot is replaced.
                File.WriteAllBytes( path, data );
            }
            catch ( IOException ioErr )
            {
                // Only IOException is handled here. Other exceptions propagate, and when they do,
                // the cache update below is skipped.
                Debug.LogWarning( "CameraAnimFileManager.SetThumbnailTexture() : Failed to save image." );
                Debug.LogException( ioErr );
            }

            // The cache update is reached even after an IOException, so this session still returns
            // the given texture. The cache then holds a reference to the caller's texture, and
            // OnDestroy will destroy it.
            _cachedSnapshotThumbnailDict[ key ] = tex;
        }
    }
    #endregion
}
