/// <summary>
/// Per-orbit settings; the speed and direction fields feed GameUtils.ChangeSpeedAndDirection.
/// </summary>
public class OrbitInfo
{
    //궤도에 있는 모든 Sate Count
	public int defaultSateCount;

    //남은 Sate Count
	public int nextSateCount;

    //Interval 
	public int changeInterval;
	public int[] randomIntervals;

    //회전 방향
	public bool clockwise;
	public int changeDirection;
	public int[] randomDirections;

    //인벤토리에 저장될 Sate Count
	public int genSateCount;

    //궤도에 Sate가 생성 되었는지.
	public bool isVisited;

    //궤도에 Sate가 생성 되가능 유무
	public bool isDisabled;


    //궤도 번호
	public int index = -1;

    //궤도 반경
	public float radius = 4.0f;

    //Sate 생성 timeout
	public int timeout = 20;

    //최대 Sate Count
	public int maxSateCount = 10;

    //빠른 속도
	public float fastTime = 3.0f;

    //느린 속도
	public float slowTime = 3.0f;



    /// <summary>
    /// True while fewer than maxSateCount satellites have been generated.
    /// </summary>
    public bool RemainGenSate()
    {
		return maxSateCount > genSateCount;
    }

	public void IncreaseGenSateCount()
	{
		genSateCount++;
	}
}
