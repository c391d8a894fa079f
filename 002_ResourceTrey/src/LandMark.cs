/*
 * Plain record tying an age and level to the experience it needs and a name tag string.
 */
using UnityEngine;
public class LandMark
{
	public Age.TYPE age;
	public int level;
	public int needExp;
	public string nameTag;

	public LandMark(Age.TYPE _age, int _level, int _needExp, string _nameTag)
	{
		age = _age;
		level = _level;
		needExp = _needExp;
		nameTag = _nameTag;
	}
}
