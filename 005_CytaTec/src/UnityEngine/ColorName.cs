namespace UnityEngine
{
	/// <summary>
	/// Named colour table placed in the UnityEngine namespace, so scripts need no extra using.
	/// Fields are static but not readonly: assigning ColorName.Red, or writing through it as in
	/// ColorName.Red.a = 0, changes the colour for every later reader. Color is a struct, so a copy
	/// taken into a local can be changed freely. All fields are built together, no later than the
	/// first read of any of them.
	/// </summary>
	public class ColorName
	{

		/// <summary>
		/// The three-argument Color constructor sets alpha to 1, so every entry here is opaque.
		/// </summary>
		public static Color Black = new Color(0.00f, 0.00f, 0.00f);  //Black    검정

		//순수한 그레이계열
		public static Color DarkSlateGray = new Color(0.1843137f, 0.3098039f, 0.3098039f);   // DarkSlateGray  거의 까망
		public static Color SlateGray = new Color(0.4392157f, 0.5019608f, 0.5647059f);   // SlateGray    아마 거의 검정중 가장 밝은색 회색
		public static Color LightSlateGray = new Color(0.4666667f, 0.5333334f, 0.6f);  // LightSlateGray   위에거 비슷 아마 거의 검정중 가장 밝은색 회색? 정도의 어두운색
		public static Color DimGray = new Color(0.4117647f, 0.4117647f, 0.4117647f);   // DimGray     진한 회색
		/// <summary>
		/// 128/255 = 0.5019608, the same channel value used by Navy, Purple, Maroon, Teal, Green
		/// and Olive.
		/// </summary>
		public static Color Gray = new Color(0.5019608f, 0.5019608f, 0.5019608f);   // Gray      회색
		/// <summary>
		/// At 169/255 = 0.6627451 this is lighter than Gray at 128/255, so the names do not order
		/// brightness.
		/// </summary>
		public static Color DarkGray = new Color(0.6627451f, 0.6627451f, 0.6627451f);  // DarkGray     어두운 회색    
		public static Color Silver = new Color(0.7529412f, 0.7529412f, 0.7529412f);  // Silver      밤을 비추는는 은 자체
		public static Color LightGrey = new Color(0.827451f, 0.827451f, 0.827451f);  // LightGrey    고급스러운 밝은 회색
		public static Color GainSboro = new Color(0.8627451f, 0.8627451f, 0.8627451f);   // GainSboro    유리같은색
		public static Color White = new Color(1.0f, 1.0f, 1.0f);   // White      하양 휘
		//  더 밝아지면 거의 하양


		//그레이는 아니지만 회색 비슷한 계열?
		public static Color SeaShell = new Color(1f, 0.9607843f, 0.9333333f);     // SeaShell   거의 하양이지만 상아색
		public static Color Snow = new Color(1f, 0.9803922f, 0.9803922f);     // Snow    거의 하양이지만 눈
		public static Color GhostWhite = new Color(0.972549f, 0.972549f, 1.0f);  // GhostWhite   거의 하양이지만 유령
		public static Color FloralWhite = new Color(1f, 0.9803922f, 0.9411765f);  // FloralWhite     거의 하양이지만 꽃(내가 붙인건 아님)
		/// <summary>
		/// 245/255 = 0.9607843 on all three channels.
		/// </summary>
		public static Color WhiteSmoke = new Color(0.9607843f, 0.9607843f, 0.9607843f);   // WhiteSmoke    거의 하양이지만 흰연기
		public static Color AliceBlue = new Color(0.9411765f, 0.972549f, 1.0f);  // AliceBlue    거의 하양이지만 파울
		public static Color Azure = new Color(0.9411765f, 1f, 1f);   // Azure     거의 하양이지만 하늘
		public static Color OldLace = new Color(0.9921569f, 0.9607843f, 0.9019608f);  // OldLace   거의 하양이지만 옛날 레이스
		public static Color MintCream = new Color(0.9607843f, 1f, 0.9803922f);  // MindCream     거의 하양이지만 민트
		public static Color PapayaWhip = new Color(1f, 0.9372549f, 0.8352941f);  // PapayaWhip    거의 하양이지만 파파야채찍
		public static Color PeachPuff = new Color(1f, 0.854902f, 0.7254902f);  // PeachPuff    거의 하양이지만 복숭아
		public static Color Linen = new Color(0.9803922f, 0.9411765f, 0.9019608f);  // Linen     거의 하양이지만 아마천
		public static Color PaleGoldenRod = new Color(0.9333333f, 0.9098039f, 0.6666667f);  // PaleGoldenRod  거의 하양이지만 연한 황금
		public static Color MistyRose = new Color(1f, 0.8941177f, 0.8823529f);  // MistyRose      거의 하양이지만 어슴푸레한 장미
		public static Color Moccasin = new Color(1f, 0.8941177f, 0.7098039f);  // Moccasin      거의 하양이지만 모카신
		public static Color NavajoWhite = new Color(1f, 0.8705882f, 0.6784314f);   // NavajoWhite   거의 하양이지만 나바호
		public static Color Tan = new Color(0.8235294f, 0.7058824f, 0.5490196f);   // Tan     거의 하양이지만 갈색      
		public static Color Wheat = new Color(0.9607843f, 0.8705882f, 0.7019608f);  // Wheat     거의 하양이지만 밀      
		public static Color LightGoldenRodYellow = new Color(0.9803922f, 0.9803922f, 0.8235294f);   // LightGoldenRodYellow      거의 하양이지만 밝은 황금 노랑
		public static Color LightYellow = new Color(1f, 1f, 0.8784314f);    // LightYellow 거의 하양이지만 밝은 노랑
		public static Color CornSilk = new Color(1f, 0.972549f, 0.8627451f);    // CornSilk    거의 하양이지만 옥수수 비단색
		public static Color AntiqueWhite = new Color(0.9803922f, 0.9215686f, 0.8431373f);  // AntiqueWhite    거의 하양이지만 앤틱 혹은 올드한 하양색
		public static Color Beige = new Color(0.9607843f, 0.9607843f, 0.8627451f);  // Beige     거의 하양이지만 베이지?아마 상아색 비슷한 계열 
		public static Color LemonChiffon = new Color(1f, 0.9803922f, 0.8039216f);   // LemonChiffon      거의 하양이지만 레몬(신맛) 시폰
		public static Color Ivory = new Color(1f, 1f, 0.9411765f);    // Ivory     거의 하양이지만 상아

		public static Color Khaki = new Color(0.9411765f, 0.9019608f, 0.5490196f);  // Khaki    거의 하양이지만 카키 아마 칼라는 까망으로 가면 그레이로 끌리는듯
		public static Color Lavender = new Color(0.9019608f, 0.9019608f, 0.9803922f);    // Lavender    거의 하양이지만 라벤다 아마 갈색라벤다?
		public static Color LavenderBlush = new Color(1f, 0.9411765f, 0.9607843f);  // LavenderBlush  거의 하양이지만 라벤다 붉은

		public static Color Bisque = new Color(1f, 0.8941177f, 0.7686275f);   // Bisque   갈색 비스킷과 상아색 사이색
		public static Color BlancheDalmond = new Color(1f, 0.9215686f, 0.8039216f);   // BlancheDalmond// 비스킷과 상아색 사이색인데 밝은색
		public static Color Burlywood = new Color(0.8705882f, 0.7215686f, 0.5294118f);  // Burlywood //갈색 비스킷에가까운 계열
		public static Color Peru = new Color(0.8039216f, 0.5215687f, 0.2470588f);  // Peru // 황금색계열
		public static Color DarkturQuoise = new Color(0.0f, 0.8078431f, 0.8196079f);  // DarkturQuoise // 보석 청록색

		public static Color DeepSkyBlue = new Color(0.0f, 0.7490196f, 1.0f);  // DeepSkyBlue // 거의 하늘색
		public static Color AquaMarine = new Color(0.4980392f, 1f, 0.8313726f);   // AquaMarine // 거의 비취옥?
		public static Color DodgerBlue = new Color(0.1176471f, 0.5647059f, 1.0f);  // DodgerBlue // 디코젹블루
		/// <summary>
		/// Cyan and Aqua hold the same value (0,1,1), as do Magenta and Fuchsia (1,0,1). They are
		/// separate fields, so changing one leaves the other as it was.
		/// </summary>
		public static Color Cyan = new Color(0f, 1f, 1f);   // Cyan  // 스칼렛
		public static Color Honeydew = new Color(0.9411765f, 1f, 0.9411765f);  // Honeydew // 거의하양꿀

		public static Color LightSkyBlue = new Color(0.5294118f, 0.8078431f, 0.9803922f);  // LightSkyBlue  // 밝은 하늘색
		public static Color PaleturQuoise = new Color(0.6862745f, 0.9333333f, 0.9333333f);  // PaleturQuoise   // 옅은 보석 청록색
		public static Color LightCyan = new Color(0.8784314f, 1f, 1f);   // LightCyan // 밝은 멧스칼렛
		public static Color LightBlue = new Color(0.6784314f, 0.8470588f, 0.9019608f);  // LightBlue  // 밝은 파랑
		public static Color LightSteelBlue = new Color(0.6784314f, 0.8470588f, 0.9019608f);   // LightSteelBlue//  밝은 철청
		public static Color TurQuoise = new Color(0.2509804f, 0.8784314f, 0.8156863f);  // TurQuoise // 보석 청록색     
		public static Color MediumTurQuoise = new Color(0.282353f, 0.8196079f, 0.8f);   // MediumTurQuoise  // 중괄호 보석 청록색
		public static Color Aqua = new Color(0.0f, 1f, 1f);    //  Aqua // 스칼렛
		public static Color MediumSlateBlue = new Color(0.4823529f, 0.4078431f, 0.9333333f);   // MediumSlateBlue //계속나오는철청
		public static Color MidnightBlue = new Color(0.09803922f, 0.09803922f, 0.4392157f);   // MidnightBlue //자정의 파랑
		public static Color CornFlowerBlue = new Color(0.3921569f, 0.5843138f, 0.9294118f);   // CornFlowerBlue// 수레국화그림 채색
		/// <summary>
		/// 205/255 = 0.8039216, the same value found in Peru's and IndianRed's red channel and
		/// LimeGreen's green channel.
		/// </summary>
		public static Color MediumBlue = new Color(0f, 0f, 0.8039216f);    // MediumBlue//중괄호 파랑
		public static Color SlateBlue = new Color(0.4156863f, 0.3529412f, 0.8039216f);  // SlateBlue//철청
		public static Color SteelBlue = new Color(0.2745098f, 0.509804f, 0.7058824f);   // SteelBlue//철청
		public static Color Blue = new Color(0f, 0f, 1f);    // Blue//파랑
		public static Color DarkSlateBlue = new Color(0.282353f, 0.2392157f, 0.5450981f);  // DarkSlateBlue//어두운 철청
		public static Color CadetBlue = new Color(0.372549f, 0.6196079f, 0.627451f);   // CadetBlue//청소년기 파랑
		public static Color SkyBlue = new Color(0.5294118f, 0.8078431f, 0.9215686f);    // SkyBlue//하늘옆를 무지개 한바뀌 돌아 첫번째 느낌의 파랑
		public static Color RoyalBlue = new Color(0.254902f, 0.4117647f, 0.8823529f);   // RoyalBlue//하늘옆를 무지개 한바뀌 돌아 첫번째 느낌의 파랑
		public static Color PowderBlue = new Color(0.6901961f, 0.8784314f, 0.9019608f);  // PowderBlue//파우더 파랑
		public static Color Navy = new Color(0f, 0f, 0.5019608f);    // Navy//군청
		public static Color DarkBlue = new Color(0f, 0f, 0.5450981f);    // DarkBlue//어두운 파랑
		public static Color BlueViolet = new Color(0.5411765f, 0.1686275f, 0.8862745f);  // BlueViolet//수레국화 보라/파랑

		/// <summary>
		/// 139/255 = 0.5450981, shared with other dark entries such as DarkRed, DarkBlue and
		/// DarkCyan.
		/// </summary>
		public static Color DarkMagenta = new Color(0.5450981f, 0f, 0.5450981f);    // DarkMagenta//어두운 마젠타
		public static Color DarkOrchid = new Color(0.6f, 0.1960784f, 0.8f);  // DarkOrchid//어두운 난꽃색
		public static Color DarkViolet = new Color(0.5803922f, 0f, 0.827451f);   // DarkViolet//어두운 제비꽃색
		public static Color Magenta = new Color(1.0f, 0.0f, 1.0f);   // Magenta//마젠타
		public static Color Fuchsia = new Color(1.0f, 0.0f, 1.0f);   // Fuchsia//마젠타
		public static Color MediumVioletRed = new Color(0.7803922f, 0.08235294f, 0.5215687f);  //MediumVioletRed//중간제비꽃빨강
		public static Color MediumOrchid = new Color(0.7294118f, 0.3333333f, 0.827451f);//MediumOrchid  //중간난꽃색
		public static Color MediumPurple = new Color(0.5764706f, 0.4392157f, 0.8588235f);//MediumPurple  //중간보라
		public static Color Crimson = new Color(0.8627451f, 0.07843138f, 0.2352941f);   // Crimson  진홍 진빨강
		public static Color DeepPink = new Color(1.0f, 0.07843138f, 0.5764706f);  // DeepPink 진홍
		public static Color LightPink = new Color(1.0f, 0.7137255f, 0.7568628f);  // LightPink  분홍 압도적으로 분홍색..
		public static Color HotPink = new Color(1.0f, 0.4117647f, 0.7058824f);   // HotPink 진빨강
		public static Color Pink = new Color(1.0f, 0.7529412f, 0.7960784f);   // Pink 분홍
		public static Color Plum = new Color(0.8666667f, 0.627451f, 0.8666667f); // Plum// 자두
		public static Color Purple = new Color(0.5019608f, 0.0f, 0.5019608f);   // Purple// 보라
		public static Color Violet = new Color(0.9333333f, 0.509804f, 0.9333333f);   // Violet// 제비꽃
		public static Color Thistle = new Color(0.8470588f, 0.7490196f, 0.8470588f); // Thistle//엉겅퀴
		public static Color Orchid = new Color(0.854902f, 0.4392157f, 0.8392157f);   // Orchid // 난꽃(나변)
		public static Color Indigo = new Color(0.2941177f, 0.0f, 0.509804f);   // Indigo
		public static Color Brown = new Color(0.6470588f, 0.1647059f, 0.1647059f); // Brown  갈색인데 갈색중에서 제일 빨간색임

		public static Color DarkSalmon = new Color(0.9137255f, 0.5882353f, 0.4784314f); // SaamonColor중 가장 어두운색  
		public static Color LightCoral = new Color(0.9411765f, 0.5019608f, 0.5019608f); // 밝은 산호색
		public static Color IndianRed = new Color(0.8039216f, 0.3607843f, 0.3607843f); // 인도의 지역산 붉은색 빨간색..
		public static Color LightSalmon = new Color(1.0f, 0.627451f, 0.4784314f); // 밝은 연어색
		public static Color PaleVioletRed = new Color(0.8588235f, 0.4392157f, 0.5764706f); // 옅은 제비꽃 붉은색이지만 제비꽃보다 더 갈색도는 느낌?
		public static Color SandyBrown = new Color(0.9568627f, 0.6431373f, 0.3764706f); // 모래 갈색
		public static Color Salmon = new Color(0.9803922f, 0.5019608f, 0.4470588f); // 연어 색
		public static Color Tomato = new Color(1.0f, 0.3882353f, 0.2784314f); //토마토 색
		public static Color OrangeRed = new Color(1.0f, 0.2705882f, 0.0f); // 오렌지 색에서 진한 빨강색
		public static Color Red = new Color(1.0f, 0.0f, 0.0f); //Red 레드 식용색소등에 쓰이는 빨강색
		public static Color Maroon = new Color(0.5019608f, 0.0f, 0.0f); //암적색
		public static Color DarkRed = new Color(0.5450981f, 0.0f, 0.0f); //어두운 빨강
		public static Color FireBrick = new Color(0.6980392f, 0.1333333f, 0.1333333f); // 화염색
		public static Color Chocolate = new Color(0.8235294f, 0.4117647f, 0.1176471f); // 초콜릿 갈색
		public static Color SaddleBrown = new Color(0.5450981f, 0.2705882f, 0.07450981f); // 말안장 갈색
		public static Color Sienna = new Color(0.627451f, 0.3215686f, 0.1764706f); // 시에나 갈색
		public static Color RosyBrown = new Color(0.7372549f, 0.5607843f, 0.5607843f); // 로지 갈색
		public static Color Coral = new Color(1.0f, 0.4980392f, 0.3137255f); // 산호색
		public static Color DarkOrange = new Color(1.0f, 0.5490196f, 0.0f); // 어두운 오렌지
		/// <summary>
		/// 165/255 = 0.6470588, the same value as Brown's red channel.
		/// </summary>
		public static Color Orange = new Color(1.0f, 0.6470588f, 0.0f); //오렌지 
		public static Color DarkGoldenRod = new Color(0.7215686f, 0.5254902f, 0.04313726f);   // 어두운 황금색
		/// <summary>
		/// 215/255 = 0.8431373 for green.
		/// </summary>
		public static Color Gold = new Color(1.0f, 0.8431373f, 0.0f);   // 황금색
		public static Color Yellow = new Color(1.0f, 1.0f, 0.0f);   // 황금
		/// <summary>
		/// 127/255 = 0.4980392 for red, the same value SpringGreen uses for blue.
		/// </summary>
		public static Color Chartreuse = new Color(0.4980392f, 1f, 0.0f);   // 샤르투르 연두
		public static Color LawnGreen = new Color(0.4862745f, 0.9882353f, 0.0f); // 잔디 녹색
		public static Color Lime = new Color(0f, 1f, 0.0f);    // 라임. 신맛 나는 열매 녹색
		public static Color LimeGreen = new Color(0.1960784f, 0.8039216f, 0.1960784f); // 라임 녹색
		public static Color SpringGreen = new Color(0f, 1f, 0.4980392f);    // 봄 녹색
		public static Color MediumSeaGreen = new Color(0.2352941f, 0.7019608f, 0.4431373f); // MediumSeaGreen 중간 바다녹색
		public static Color GreenYellow = new Color(0.6784314f, 1f, 0.1843137f);    // GreenYellow   녹황색
		public static Color DarkSeaGreen = new Color(0.5607843f, 0.7372549f, 0.5607843f);   // 어두운 바다녹색
		public static Color LightGreen = new Color(0.5647059f, 0.9333333f, 0.5647059f);   // 밝은 녹색
		public static Color PaleGreen = new Color(0.5960785f, 0.9843137f, 0.5960785f);    // 눈녹색
		public static Color YellowGreen = new Color(0.6039216f, 0.8039216f, 0.1960784f); // 옐로 녹색
		public static Color SeaGreen = new Color(0.1803922f, 0.5450981f, 0.3411765f);   // 바다 녹색
		public static Color MediumSpringGreen = new Color(0f, 0.9803922f, 0.6039216f);    //중간 봄 녹색
		public static Color LightSeaGreen = new Color(0.1254902f, 0.6980392f, 0.6666667f); // 밝은 바다녹색 
		public static Color MediumAquaMarine = new Color(0.4f, 0.8039216f, 0.6666667f);   // MediumAquaMarine 중간 비취옥
		public static Color ForestGreen = new Color(0.1333333f, 0.5450981f, 0.1333333f);  // 숲녹색
		public static Color DarkCyan = new Color(0f, 0.5450981f, 0.5450981f);   // 어두운 멧스칼렛
		public static Color Teal = new Color(0f, 0.5019608f, 0.5019608f);   // 청색(밝은 청록색)
		/// <summary>
		/// 100/255 = 0.3921569, darker than the 128/255 green channel of Green.
		/// </summary>
		public static Color DarkGreen = new Color(0f, 0.3921569f, 0f);   // 어두운 녹색
		public static Color DarkOliveGreen = new Color(0.3333333f, 0.4196078f, 0.1843137f);   // 어두운 감람나무 초록
		public static Color Green = new Color(0f, 0.5019608f, 0f);    // 녹색
		public static Color Olive = new Color(0.5019608f, 0.5019608f, 0f);   // 감람나무 올리브 초록
		public static Color OliveDrab = new Color(0.4196078f, 0.5568628f, 0.1372549f);   // 옛날 오드리햅번 스타일의 올리브색
		public static Color DarkKhaki = new Color(0.7411765f, 0.7176471f, 0.4196078f);   // 어두운 카키색
		public static Color GoldenRod = new Color(0.854902f, 0.6470588f, 0.1254902f); // 황금 막대색
	} // end class
} // end namespace
