using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 화면 중앙에 경고 테스트를 띄우는 UI 풀 관리 클래스.
/// </summary>
public class EvriViaBattleUIAlertView : MonoBehaviour
{
	/// <summary>
	/// 프리팹에 대한 레퍼런스.
	/// </summary>
	public EvriViaBattleUIMessage messagePrefab;
	/// <summary>
	/// 메시지들을 관리할 Grid.
	/// </summary>
	public UIGrid messageGrid;
	/// <summary>
	/// 풀의 크기를 결정. 이 갯수를 넘길 경우, 즉시 표시에 대한 요청은 순서대로 Hide 처리됩니다.
	/// </summary>
	public int maxCount = 1;
	/// <summary>
	/// 필요한 슬롯에 대한 메시지들을 관리.
	/// </summary>
	private List<EvriViaBattleUIMessage> _messages = new List<EvriViaBattleUIMessage>();
	/// <summary>
	/// 요청된 순서대로 메시지들을 관리.
	/// </summary>
	private Queue<EvriViaBattleUIMessage> _messageQueue = new Queue<EvriViaBattleUIMessage>();
	/// <summary>
	/// 생성되는 message들의 이름을 구분하기 위해 사용.
	/// </summary>
	private int _index;
	/// <summary>
	/// 스프링에 대한 강도 디폴트는 15f입니다.
	/// </summary>
	public float strength = 15.0f;

    /// <summary>
    /// Monobehaivor Awake. 초기화.
    /// </summary>
    public	void	Awake()
	{
		messagePrefab.gameObject.SetActive(false);

		//최소 1개는 있어야 한다.
		if (maxCount < 1)
			maxCount = 1;
	}

    /// <summary>
    /// 지정한 문자열과 폰트 사이즈로 지정된 지속시간(초)동안 표시됨.
    /// </summary>
    public	void	ShowAlert(string text, float fontSize = 32, float duration = 3.0f)
	{
		//사이즈를 초과한 메시지는 우선 순위대로 제거
		while (_messageQueue.Count >= maxCount)
		{
			var message = _messageQueue.Dequeue();
			if (message.isShowing) 
                message.Hide(true, true);
        }

		//사용 가능한 메시지를 검색
		EvriViaBattleUIMessage msg = null;

		for (int i=0;i<_messages.Count;i++)
		{
			if (_messages[i].isShowing == false)
			{
				msg = _messages[i];	break;
			}
		}

		//없을 시 새로 만듬.
		if (msg == null)
		{
			msg = NGUITools.AddChild(messageGrid.gameObject, messagePrefab.gameObject).GetComponent<EvriViaBattleUIMessage>();

			msg.onHide = () =>
			{
				// Only removes itself when it is at the head; a message hidden from the middle
				// stays queued until it reaches the front.
				if (_messageQueue.Count > 0 && _messageQueue.Peek() == msg) _messageQueue.Dequeue();
				messageGrid.Reposition();
			};

			_messages.Add(msg);
		}

        //이름은 index.
        msg.name = string.Format("message(#{0:00000})", ++_index);
        msg.transform.localPosition = Vector3.zero;
		
        // Alert Show
        msg.Show(text, fontSize, duration);

        //queue에 넣자.
        _messageQueue.Enqueue(msg);

        //다시 재정렬.        
        messageGrid.animateSmoothly = true;
        messageGrid.hideInactive = true;
        messageGrid.sorting = UIGrid.Sorting.Alphabetic;
        messageGrid.Reposition();

        List<Transform> list = messageGrid.GetChildList();

        for (int i = 0; i < list.Count; i++)
        {
            var springPos = list[i].GetComponent<SpringPosition>();
            if (springPos != null)
            {
                springPos.strength = strength;
            }

            var widgets = list[i].GetComponentsInChildren<UIWidget>();

            for (int j = 0; j < widgets.Length; ++j)
            {
                // Each row gets its own block of 20 depths: a widget at depth 5 in row 2 ends up
                // at 45; this assumes widget depths in the prefab stay below 20.
                widgets[j].depth = widgets[j].depth % 20 + (20 * i);
            }
        }
    }

    /// <summary>
    /// 메시지의 Hide를 요청할 수 있음.
    /// </summary>
    public void Clear()
    {
        while (_messageQueue.Count > 0)
        {
            _messageQueue.Dequeue().Hide(true, false);
        }
    }
}
