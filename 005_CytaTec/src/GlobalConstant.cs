/*
 * Fixed tuning values shared across the game: matchup multipliers, stat caps, correction factors,
 * knockback and movement figures, per-monster placement and scale, wave lanes, volume multipliers
 * and arena settings.
 */
using UnityEngine;

public class GlobalConstant
{
	/// <summary>
	/// Each factor is wrapped in a SecureValue. Applied to 100, they would give 130 for advantage,
	/// 100 for equal and 40 for disadvantage.
	/// </summary>
	public static readonly CytaTec.SecureValue synastryAdvantage = new CytaTec.SecureValue(1.3f);
	public static readonly CytaTec.SecureValue synastryEqual = new CytaTec.SecureValue(1f);
	public static readonly CytaTec.SecureValue synastryDisadvantage = new CytaTec.SecureValue(0.4f);

	/// <summary>
	/// The cap lives only in this private SecureValue. Callers read it as a double through
	/// statMaxAttackSpeed.
	/// </summary>
	private static readonly CytaTec.SecureValue _statMaxAttackSpeed = new CytaTec.SecureValue(0.2);
	public static double statMaxAttackSpeed { get { return _statMaxAttackSpeed.doubleValue; } }
	public static readonly CytaTec.SecureValue _statMaxCDR = new CytaTec.SecureValue(0.5);
	public static double statMaxCDR { get { return _statMaxCDR.doubleValue; } }

	/// <summary>
	/// These factors stay between 0.1 and 1.2, except correctionFirstTarget at 200 and the warrior
	/// and paladin values at 20.
	/// </summary>
	public const float correctionSingleHeal		= 0.5f;
	public const float correctionPartyHeal		= 0.2f;
	public const float correctionOverHeal		= 0.2f;
	public const float correctionPartyDamage	= 0.1f;
	public const float correctionCurrentTarget	= 1.2f;
	public const float correctionTaunt			= 1.2f;
	public const float correctionFirstTarget	= 200f;
	public const float correctionWarrior		= 20f;
	public const float correctionPaladin		= 20f;
	public const float correctionBerserker		= 1f;
	public const float correctionRogue			= 1f;
	public const float correctionMage			= 1f;
	public const float correctionPriest			= 0.8f;

	/// <summary>
	/// The tornado knockback lasts 0.5 with a height of 1, like the wave knockback below, but
	/// travels 3 instead of 4.
	/// </summary>
	public const float tornadoKnockBackDuration = 0.5f;
	public const float tornadoKnockBackDistance = 3f;
	public const float tornadoKnockBackHeight = 1f;
	/// <summary>
	/// The minimum and maximum form a height range of 1 to 5.
	/// </summary>
	public const float tornadoHeightMin = 1f;
	public const float tornadoHeightMax = 5f;
	public const float standardMovementSpeed = 8f;
	public const float defaultUnitColliderRadiusMagnification = 1.1f;
	public const float defaultUnitColliderHeightMagnification = 1f;
	public const float autoBattleMoveWaitTime = 1f;
	
	public const float zoomOutCorrectionWidth = 2f;
	public const float zoomOutCorrectionHeight = 2f;
	
	//モンスターに依存する補正
	public static readonly Vector3 positionAncientGolem = new Vector3(0.0f,-0.8f,0.0f);
	/// <summary>
	/// Every offset only lowers the model along y, except Khan's, which also shifts it 0.29 along
	/// z.
	/// </summary>
	public static readonly Vector3 positionIshila = new Vector3(0.0f,-0.6f,0.0f);
	public static readonly Vector3 positionRochester = new Vector3(0.0f, -0.75f, 0.0f);
	public static readonly Vector3 positionPinatubo = new Vector3(0.0f, -0.75f, 0.0f);
	public static readonly Vector3 positionSylphid = new Vector3(0.0f, -0.75f, 0.0f);
	public static readonly Vector3 positionVermouth = new Vector3(0.0f, -1.0f, 0.0f);
	public static readonly Vector3 positionBastet = new Vector3(0.0f, -0.675f, 0.0f);
	public static readonly Vector3 positionRosinante = new Vector3(0.0f, -0.675f, 0.0f);
	public static readonly Vector3 positionThanatos = new Vector3(0.0f, -1.8f, 0.0f);
	public static readonly Vector3 positionKramute = new Vector3(0.0f, -1.0f, 0.0f);
	public static readonly Vector3 positionTigerlord = new Vector3(0.0f, -1.1f, 0.0f);
	public static readonly Vector3 positionKhan = new Vector3(0.0f,-2.5f,0.29f);
	/// <summary>
	/// The fallback offset equals AncientGolem's value of -0.8 on y.
	/// </summary>
	public static readonly Vector3 positionBossDefault = new Vector3(0.0f,-0.8f,0.0f);

	/// <summary>
	/// Most monsters share 0.25 with scaleBossDefault. Only AncientGolem at 0.2 and Khan at 0.12
	/// differ.
	/// </summary>
	public const float scaleAncientGolem = 0.2f;
	public const float scaleIshila = 0.25f;
	public const float scaleRochester = 0.25f;
	public const float scalePinatubo = 0.25f;
	public const float scaleSylphid = 0.25f;
	public const float scaleVermouth = 0.25f;
	public const float scaleBastet = 0.25f;
	public const float scaleRosinante = 0.25f;
	public const float scaleThanatos = 0.25f;
	public const float scaleKramute = 0.25f;
	public const float scaleTigerlord = 0.25f;
	public const float scaleKhan = 0.12f; //頭だけに見える
	public const float scaleBossDefault = 0.25f;


	//パーティマージンによる補正
	public static readonly Vector3[] positionWaveStart = 
		new Vector3[]{new Vector3(-14.6f,0f,25f),new Vector3(0,0f,25f),new Vector3(14.6f,0f,25f)};
	/// <summary>
	/// Entries at the same index share the same x (-14.6, 0 or 14.6) and differ only in z, from 25
	/// at the start to -30 here, a span of 55.
	/// </summary>
	public static readonly Vector3[] positionWaveDestination = 
		new Vector3[]{new Vector3(-14.6f,0f,-30f),new Vector3(0,0f,-30f),new Vector3(14.6f,0f,-30f)};

	public const float waveKnockBackDuration = 0.5f;
	public const float waveKnockBackDistance = 4f;
	public const float waveKnockBackHeight = 1f;

	//サウンド音量はマスター設定で調整する
	public const float volumeBGMMagnification = 0.538f;
	public const float volumeSFXMagnification = 1f;
	/// <summary>
	/// BGM is scaled to 0.538 and voice to 0.615, while SFX at 1 keeps the master level unchanged.
	/// </summary>
	public const float volumeVoiceMagnification = 0.615f;

	//闘技場の補正
	public const float arenaDamageReductionRate = 0.5f; //闘技場でのダメージが0.5倍になる。
	public const float arenaLimitTIme = 600f; //闘技場の制限時間。

	//インゲーム最適化用
	public const float autoHealingTargetValue = 0.9f;
}
