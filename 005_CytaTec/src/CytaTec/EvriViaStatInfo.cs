/*
 * Holds a unit's stats in three buffers, inputs, buffs and outputs, and keeps outputs as the
 * result of StatCalculator.CalculateTotalStatus over the other two. The constructor and the buffs
 * setter recompute outputs, but code that edits the inputs buffer directly must call Calculate
 * itself. CytaTecTownStat turns town structure data into one bonus buffer per class number 1 to 6,
 * which StatCalculator.CalculateTownEquipStats looks up by job and appends to a StatInfo's inputs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CytaTec {
	public class StatInfo {
		private StatInfoDescriptor _descriptor;
		private StatBuffer _inputs = new StatBuffer();
		private StatBuffer _buffs = new StatBuffer();
		private StatBuffer _outputs = new StatBuffer();

		/// <summary>
		/// A zero descriptor id is rejected before anything is stored, and outputs are calculated
		/// at once, so every property reads calculated values from the start.
		/// </summary>
		public StatInfo(StatInfoDescriptor descriptor, StatBuffer status) {
			if (descriptor.id == 0) throw new System.ArgumentException("id couldn't be zero.");
			if (status == null) throw new System.ArgumentException("status could not be null.");

			_descriptor = descriptor;
			_inputs.CopyFrom(status);
			Calculate();
		}

		#region Properties
		public int id { get { return _descriptor.id; } } // role id, monster id, npc id, element id, ...
		public long seq { get { return descriptor.seq; } } //item seq

		public int level { get { return _outputs.level; } }
		public int grade { get { return _outputs.grade; } }

		public double strength { get { return _outputs.strength; } }
		public double dexterity { get { return _outputs.dexterity; } }
		public double intelligence { get { return _outputs.intelligence; } }

		/// <summary>
		/// Random.Range with ints excludes its upper bound, and adding 1 shifts the range up by
		/// one: minDamage 10.7 and maxDamage 20.3 give Range(10, 20), which is 10 to 19, so the
		/// result is 11 to 20.
		/// </summary>
		public double attackDamage { get { return UnityEngine.Random.Range((int)minDamage, (int)maxDamage) + 1; } }

		/// <summary>
		/// The larger of spell power and attack power comes from outputs, but the correction factor
		/// comes from inputs, so buffs do not change the factor. For example, attack power 200,
		/// spell power 150 and CorrectionMin 0.9 give 180.
		/// </summary>
		public double minDamage { get { return Math.Max(_outputs[StatType.SpellPower], _outputs[StatType.AttackPower]) * _inputs[StatType.CorrectionMin]; } }
		public double maxDamage { get { return Math.Max(_outputs[StatType.SpellPower], _outputs[StatType.AttackPower]) * _inputs[StatType.CorrectionMax]; } }
		public double defaultDamage { get { return Math.Max(_outputs[StatType.SpellPower], _outputs[StatType.AttackPower]); } }

		public JobType job { get { return _descriptor.job; } }
		public AttackType attack { get { return _descriptor.attack; } }
		public ElementType element { get { return _descriptor.element; } }
		public ElementType weaponElement { get { return _descriptor.weaponElement; } }
		public ElementType armorElement { get { return _descriptor.armorElement; } }
		public SPType spType { get { return _descriptor.spType; } }
		public GenderType gender { get { return _descriptor.gender; } }
		public TableType tableType { get { return _descriptor.tableType; } }

		public StatInfoDescriptor descriptor { get { return _descriptor; } }
		/// <summary>
		/// Returns the live inputs buffer. Changes made through it reach outputs only after
		/// Calculate, as StatCalculator.CalculateTownEquipStats does.
		/// </summary>
		public StatBuffer inputs { get { return _inputs; } }

		public StatBuffer buffs {
			get { return _buffs; }
			set {
				if (value == null) throw new System.NullReferenceException("given value is null.");
				// The value given here is copied into the buffs buffer, while the inputs stay the
				// same, so the getter returns what was set.
				_buffs.CopyFrom(value);
				Calculate();
			}
		}

		public StatBuffer outputs { get { return _outputs; } }

		public double this[StatType statType] { get { return _outputs[statType]; } }
		#endregion

		public void Calculate() {
			CytaTec.StatCalculator.CalculateTotalStatus(this.descriptor, _inputs, _buffs, _outputs);
		}

		/// <summary>
		/// The constructor calculates the clone's outputs from the inputs alone. Copying buffs and
		/// then outputs afterwards gives the clone the same buffed results without a second
		/// calculation.
		/// </summary>
		public StatInfo Clone() {
			StatInfo clone = new StatInfo(_descriptor, _inputs);
			clone._buffs.CopyFrom(_buffs);
			clone._outputs.CopyFrom(_outputs);
			return clone;
		}
	}

	public class CytaTecTownStat {
		private StatBuffer _statGuardian;
		private StatBuffer _statPaladin;
		private StatBuffer _statBerserker;
		private StatBuffer _statRogue;
		private StatBuffer _statMage;
		private StatBuffer _statPriest;

		public CytaTecTownStat(Dictionary<long, UdTown> dicTown, Dictionary<long, UdTownStructure> dicStructure) {
			Update(dicTown, dicStructure);
		}

		/// <summary>
		/// Entries are keyed by structureSeq, so a later element with the same key replaces an
		/// earlier one. If either array is null, no buffer is built and GetTownBonus returns null
		/// for every class.
		/// </summary>
		public CytaTecTownStat(UdTown[] towns, UdTownStructure[] structures) {
			if (towns != null && structures != null) {
				Dictionary<long, UdTown> dicTown = new Dictionary<long, UdTown>();
				Dictionary<long, UdTownStructure> dicStructure = new Dictionary<long, UdTownStructure>();
				foreach (UdTown town in towns) {
					dicTown[town.structureSeq] = town;
				}
				foreach (UdTownStructure structure in structures) {
					dicStructure[structure.structureSeq] = structure;
				}
				Update(dicTown, dicStructure);
			}
		}

		public void Update(Dictionary<long, UdTown> dicTown, Dictionary<long, UdTownStructure> dicStructure) {
			if (dicTown != null && dicStructure != null) {
				// ptArray is shared across the six calls and filled by GetStatus through ref for
				// class numbers 1 to 6 in turn. Each result is converted into that class's buffer
				// before the next call.
				double[] ptArray = null;
				UdTownStructure.GetStatus(1, ref ptArray, dicTown, dicStructure);
				_ConvertStatBuffer(ref _statGuardian, ptArray);
				UdTownStructure.GetStatus(2, ref ptArray, dicTown, dicStructure);
				_ConvertStatBuffer(ref _statPaladin, ptArray);
				UdTownStructure.GetStatus(3, ref ptArray, dicTown, dicStructure);
				_ConvertStatBuffer(ref _statBerserker, ptArray);
				UdTownStructure.GetStatus(4, ref ptArray, dicTown, dicStructure);
				_ConvertStatBuffer(ref _statRogue, ptArray);
				UdTownStructure.GetStatus(5, ref ptArray, dicTown, dicStructure);
				_ConvertStatBuffer(ref _statMage, ptArray);
				UdTownStructure.GetStatus(6, ref ptArray, dicTown, dicStructure);
				_ConvertStatBuffer(ref _statPriest, ptArray);
			}
		}

		public StatBuffer GetTownBonus(int classType) {
			switch (classType) {
				case 1: return _statGuardian;
				case 2: return _statPaladin;
				case 3: return _statBerserker;
				case 4: return _statRogue;
				case 5: return _statMage;
				case 6: return _statPriest;
			}
			return null;
		}

		/// <summary>
		/// Creates the buffer on first use and reuses it on later Update calls. Only the Strength
		/// entry is written, taken from element 3 of the array.
		/// </summary>
		private void _ConvertStatBuffer(ref StatBuffer output, double[] intput) {
			if (output == null) {
				output = new StatBuffer();
			}

			output[StatType.Strength] = intput[3];
		}
	}
}
