/// <summary>
/// Byte-backed ids from 0 to 20 for named game variables; the byte type limits values to 0..255,
/// and the default zero value is KettleGuy01.
/// </summary>
public enum Variable : byte
{
    KettleGuy01 = 0,
    KettleGuy02 = 1,
    KettleGuy03 = 2,
    KettleGuy04 = 3,
    KettleGuy05 = 4,
    SymphonicLobePiston = 5,
    GardensPiston = 6,
    W01_L04_DrumFlower = 7,
    W01_L04_RemembraneFlower = 8,
    W02_L05_ScaleA = 9,
    W02_L05_ScaleB = 10,
    W02_L01_TrainManTrapped = 11,
    W02_TrainManIsCarryingHouse = 12,
    W02_TrainManPositionID = 13,
    SpidersInCombat = 14,
    IsTrainManStuck = 15,
    PlagueDefeated = 16,
    SpiderQueenDefeated = 17,
    W02_TrainManPositionIDPrevious = 18,
    W03_RainState = 19,
    PhoneDefeatState = 20,
}
