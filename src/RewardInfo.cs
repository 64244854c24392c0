using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 보상해금 컨텐츠의 정보
/// </summary>
public class RewardInfo {
    /// <summary>
    /// 보상해금 컨텐츠의 id
    /// </summary>
    public int id { get; set; }

    /// <summary>
    /// 보상해금 컨텐츠의 아이템 리스트
    /// </summary>
    public List<DropItem> content { get; set; }
}
