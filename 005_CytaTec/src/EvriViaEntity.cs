/*
 * Keeps a unit registered in the partition cell it stands on and adjusts its move orders toward
 * allowed cells. Init, run from Start, and Update while the unit is moving both leave the old cell
 * before entering the one under the unit's local position.
 */
using UnityEngine;

public class EvriViaEntity : MonoBehaviour
{
    public EvriViaCellPartition fieldManager;
    public EvriViaCellPartition.EvriViaCell cell;
    public float boundary;
    public Transform transform;
    public bool alive;
    // 임시로 유닛에 종속.
    public EvriViaUnit unit;

	public void Init()
    {
        alive = unit != null;
        if (alive && fieldManager != null)
        {
            if (cell != null)
            {
                cell.Leave(this);
            }
            cell = fieldManager.GetCell(unit.cachedTransform.localPosition);
            cell.Enter(this);
        }
    }

	private void Start ()
    {
        Init();
	}
	
	private void Update ()
    {
        if (alive && unit.isMovable && unit.isMoving && fieldManager != null)
        {
            if (cell != null)
            {
                cell.Leave(this);
            }
            cell = fieldManager.GetCell(unit.cachedTransform.localPosition);
            cell.Enter(this);
        }
	}

    public void MoveTo(Vector3 position)
    {
        EvriViaCellPartition.EvriViaCell cell = fieldManager.GetCell(position);
        // If the target cell is blocked, the unit goes to the centre of the first allowed cell
        // found stepping from the target back toward its current cell; otherwise it goes to the
        // exact point.
        EvriViaCellPartition.EvriViaCell adjective = fieldManager.FindAdjacentCell(this.cell, cell);
        if (cell != adjective)
        {
            unit.Move(adjective.coordinate, true);
        }
        else
        {
            unit.Move(position, true);
        }
    }
}
