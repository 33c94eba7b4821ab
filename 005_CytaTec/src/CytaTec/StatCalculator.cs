/*
 * Derives a unit's final stats from its base stats, buffs and per-job weight tables, rates element
 * matchups, and scores combat force. CalculateTownEquipStats appends equipment and town bonuses to
 * a StatInfo's inputs and then calls Calculate, which runs CalculateTotalStatus to rebuild outputs
 * from inputs and buffs. GetCombatForce reads only outputs, so it reflects the last calculation.
 */
using System;

namespace CytaTec {
	public static class StatCalculator {
		public static void CalculateTotalStatus(StatInfoDescriptor desc, StatBuffer inputs, StatBuffer buffs, StatBuffer outputs) {
			if (outputs == null) {
				return;
			}

			//일단 인풋 복사
			if (inputs != outputs) {
				// The copy is skipped when inputs and outputs are the same buffer, so everything
				// below works on that buffer in place.
				outputs.CopyFrom(inputs);
			}

			//다음 버프 적용 (버프는 레벨 적용이 안됨)
			if (buffs != null) {
				outputs.Append(buffs);
			}

			//각 스텟4개 직업보정을 곱해 더한다.
			double str = outputs[StatType.Strength];
			double dex = outputs[StatType.Dexterity];
			double intel = outputs[StatType.Intelligence];
			double con = outputs[StatType.Constitution];

			// Each job has four weight rows keyed job * 1000 plus 1 to 4, one row per base stat,
			// so job 3 reads rows 3001 to 3004.
			GdUnitStatusValue job1 = DataManager.instance.GdUnitStatusValueInfo[(byte)desc.job * 1000 + 1];
			GdUnitStatusValue job2 = DataManager.instance.GdUnitStatusValueInfo[(byte)desc.job * 1000 + 2];
			GdUnitStatusValue job3 = DataManager.instance.GdUnitStatusValueInfo[(byte)desc.job * 1000 + 3];
			GdUnitStatusValue job4 = DataManager.instance.GdUnitStatusValueInfo[(byte)desc.job * 1000 + 4];

			// Level and grade are reset from inputs after the buffs were appended, so buffs never
			// change them.
			outputs[StatType.Level] = inputs[StatType.Level];
			outputs[StatType.Grade] = inputs[StatType.Grade];

			//각 스텟별 기본값
			double attackPower = Math.Round(str*job1.attackDmg + dex*job2.attackDmg + intel*job3.attackDmg + con*job4.attackDmg);
			double spellPower = Math.Round(str*job1.magicDmg + dex*job2.magicDmg + intel*job3.magicDmg + con*job4.magicDmg);
			double HP = Math.Round(str*job1.hp + dex*job2.hp + intel*job3.hp + con*job4.hp);
			double armor = Math.Round(str*job1.armor + dex*job2.armor + intel*job3.armor + con*job4.armor);
			double resist = Math.Round(str*job1.magicRes + dex*job2.magicRes + intel*job3.magicRes + con*job4.magicRes);
			double hitRate = Math.Round(str*job1.accuracyRate + dex*job2.accuracyRate + intel*job3.accuracyRate + con*job4.accuracyRate) * 0.0001;
			double dodge = Math.Round(str * job1.dodge + dex * job2.dodge + intel * job3.dodge + con * job4.dodge) * 0.0001;
			double armorPene = Math.Round(str * job1.armorPene + dex * job2.armorPene + intel * job3.armorPene + con * job4.armorPene) * 0.0001;
			double magicPene = Math.Round(str * job1.magicPene + dex * job2.magicPene + intel * job3.magicPene + con * job4.magicPene) * 0.0001;
			double critRate = Math.Round(str * job1.critRate + dex * job2.critRate + intel * job3.critRate + con * job4.critRate) * 0.0001;

			// The derived amounts are added to what outputs already hold from inputs and buffs, so
			// flat bonuses stack with them.
			outputs[StatType.AttackPower] += attackPower;
			outputs[StatType.SpellPower] += spellPower;
			outputs[StatType.Armor] += armor;
			outputs[StatType.Resist] += resist;
			outputs[StatType.HP] += HP;
			outputs[StatType.HitRating] += hitRate;
			outputs[StatType.Dodge] += dodge;
			outputs[StatType.ArmorPenetration] += armorPene;
			outputs[StatType.SpellPenetration] += magicPene;
			outputs[StatType.CriticalRate] += critRate;

			//최대 AS 계산
			if (inputs[StatType.AttackSpeed] > 0 && outputs[StatType.AttackSpeed] < GlobalConstant.statMaxAttackSpeed)
				outputs[StatType.AttackSpeed] = GlobalConstant.statMaxAttackSpeed;

			//최대 CDR 제한
			if (outputs[StatType.CDR] > GlobalConstant.statMaxCDR)
				outputs[StatType.CDR] = GlobalConstant.statMaxCDR;
		}


		/// <summary>
		/// The checks run in order. Light against dark gives advantage either way, and any other
		/// pair involving light or dark is equal. Among the rest, fire beats earth, earth beats
		/// water and water beats fire, and the reverse pairs are disadvantaged. All other pairs,
		/// including same elements, are equal.
		/// </summary>
		public static float GetAttributeSynastry(ElementType from, ElementType to) {
			if ( (from == ElementType.Light && to == ElementType.Dark)
				|| (from == ElementType.Dark && to == ElementType.Light)
			) {	//빛과 어둠은 항상 상성 우위
				return GlobalConstant.synastryAdvantage.floatValue;        
			}
			if (from == ElementType.Light
				|| from == ElementType.Dark
				|| to == ElementType.Light
				|| to == ElementType.Dark
			) {	//빛과 어둠은 모든 속성에 상성 상태
				return GlobalConstant.synastryEqual.floatValue;
			}
			if ((from == ElementType.Fire && to == ElementType.Earth)
				|| (from == ElementType.Earth && to == ElementType.Water)
				|| (from == ElementType.Water && to == ElementType.Fire)
			) {
				return GlobalConstant.synastryAdvantage.floatValue;
			}
			if ((from == ElementType.Earth && to == ElementType.Fire)
				|| (from == ElementType.Fire && to == ElementType.Water)
				|| (from == ElementType.Water && to == ElementType.Earth)
			) {
				return GlobalConstant.synastryDisadvantage.floatValue;
			}
			
			return GlobalConstant.synastryEqual.floatValue;
		}

		public static int GetCombatForce(StatInfo info) {
			if(info != null)
				return GetCombatForce(info.descriptor, info.outputs);
			return 0;
		}

		public static int GetCombatForce(StatInfoDescriptor desc, StatBuffer outputs) {
			if (outputs != null) {
				//전투력 산정식
				//전투력=(공격력+주문력)*1.9+(방어력+저항력)*2.1+(생명력*0.12)+(방어관통/주문관통/적중/회피/치명타 합*3*100)
				double aAttackPower = outputs[StatType.AttackPower];  //공격력
				double aSpellPower = outputs[StatType.SpellPower];    //주문력
				double aArmor = outputs[StatType.Armor];              //방어력
				double aResist = outputs[StatType.Resist];            //저항력
				double aHp = outputs[StatType.HP];                    //생명력

				double aArmorPenetration = outputs[StatType.ArmorPenetration]; //방어관통력
				double aSpellPenetration = outputs[StatType.SpellPenetration]; //주문력관통력
				double aHitRating = outputs[StatType.HitRating];    //적중력
				double aDodge = outputs[StatType.Dodge];            //회피력
				double aCriticalRate = outputs[StatType.CriticalRate];//치명타율

				double attack = 1.9;
				double defence = 2.1;
				double hp = 0.12;
				double extra = 3.0;
				// For example, attack power 100, armor 50, resist 50, HP 1000 and rate stats
				// summing to 0.1 give 190 + 210 + 120 + 30 = 550.
				double combatPower = (aAttackPower + aSpellPower) * attack
								+ (aArmor + aResist) * defence
								+ aHp * hp
								+ (aArmorPenetration + aSpellPenetration + aHitRating + aDodge + aCriticalRate) * extra * 100;

				// Adding 0.5 before the int cast rounds halves up for positive scores, so 550.5
				// becomes 551. Negative scores are truncated toward zero instead.
				return (int)(combatPower + 0.5);

			}
			return 0;
		}


		/// <summary>
		/// GetBonus 시 Total이 아니라 Structure의 Status만 넘겨주어 구조물 착용 Status만 적용 시킨다.
		/// </summary>
		public static void CalculateTownEquipStats(StatInfo statInfo, UdEquip[] equipStatInfo, CytaTecTownStat townStatInfo) {
			if (statInfo != null) {
				// bApply becomes true whenever the equipment array is non-empty or a town stat
				// object is given, even if nothing was actually added.
				bool bApply = false;
				//단종 장착 장비에 대해서 상승분 소팅해서 계산.
				if (equipStatInfo != null && equipStatInfo.Length > 0) {
					for (int it = 0; it < equipStatInfo.Length; ++it) {
						// Only items with a non-zero equipSeq whose unitSeq matches this unit add
						// their stats. The stats go into inputs rather than buffs, so they persist
						// through later buff changes.
						if (equipStatInfo[it].equipSeq != 0 && equipStatInfo[it].unitSeq == statInfo.seq)
							equipStatInfo[it].AppendStats(statInfo.inputs);
					}
					bApply = true;
				}

				//마을 건물에 대해서 상승분 소팅해서 계산.
				if (townStatInfo != null) {
					// The job, cast to byte, serves as the class number, so only jobs 1 to 6 can
					// receive a town bonus.
					StatBuffer sbTown = townStatInfo.GetTownBonus((byte)statInfo.job);
					if (sbTown != null) {
						statInfo.inputs.Append(sbTown);
					}
					bApply = true;
				}

				//둘중하나라도 적용되면 statInfo의 스탯을 변경하고 Calculate Stat를 통해 Output값을 변경.
				if (bApply) {
					statInfo.Calculate();
				}
			}
		}
	}
}
