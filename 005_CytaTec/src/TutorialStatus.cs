/// <summary>
/// UdUser.statusTutorial values that have their own battle tutorials: after 1-1 the 1-2 quest is
/// the battle training, after 1-2 the 1-3 quest brings the book of Saturos.
/// </summary>
public enum TutorialStatus
{
    total_battle_training = UdUser.TUTORIAL_QUEST_1_1,
    book_of_saturos = UdUser.TUTORIAL_QUEST_1_2,
}
