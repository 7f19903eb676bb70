using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/*
 * Класс, контролирующий свойства отдельной карты.
 * Компонент находится в каждой карте.
 */
public class CardControl : MyMonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerClickHandler
{
    public RectTransform rectTranform;
    Image image;
    Image childImage;
    public Sprite faceSprite;
    public Sprite backSprite;
    DeckItem deckItem;
    Quaternion targetRotation = Quaternion.Euler(0, 180f, 0);
    Vector3 buttonVelocity = Vector3.zero, targetPosition, targetScale;
    float smoothTime = 0.05f;
    bool isMove = false;
    Vector3 smallScale = new Vector3(0.75f, 0.75f, 0.75f);
    public Card card;
    public Table table; // Table скрипт на столика
    public HumanControl humanControl; // Скрипт игрока
    bool isPlayerDrag = false;
    Vector2 offset;
    Vector3 newPos;
    bool isFace;
    bool isSmallSize;
    float cardSmooth;
    
    public void SetCard(Card _card, Table _table)
    {
        SetGameManagerLink();
        rectTranform = GetComponent<RectTransform>();
        // The back sprite index comes from the saved preference, so it must stay within the range
        // of gm.backs or the lookup throws.
        backSprite = gm.backs[PlayerPrefs.GetInt(Pref.back)];
        image = GetComponent<Image>();
        // The first child holds the visible face or back image, so the prefab must always have a
        // child with an Image at index 0.
        childImage = transform.GetChild(0).GetComponent<Image>();
        childImage.gameObject.SetActive(true);
        childImage.overrideSprite = backSprite;
        cardSmooth = CardSmooth();
        card = _card;
        table = _table;
        // Hand 0 is taken as the human player, so every card refers to the same HumanControl
        // whatever hand it sits in.
        humanControl = table.hands[0].GetComponent<HumanControl>();
        SetSprite();
    }

    /*
     * Устанавливает спрайт карты.
     * вызывается при установке свойств карты и если сменился ее вид.
     */
    public void SetSprite()
    {
        // Для удобства работы создается класс DeckItem, содержащий все карты одной колоды.
        deckItem = gm.decks[PlayerPrefs.GetInt(Pref.deck)];
        // Получаем спрайт карты по ее имени.
        faceSprite = (Sprite)deckItem.GetType().GetField(card.suit + card.rank).GetValue(deckItem);
    }

    /*
     * Устанавливает спрайт рубашки карты.
     * вызывается если сменился ее вид.
     */
    public void SetBackSprite()
    {
        backSprite = gm.backs[PlayerPrefs.GetInt(Pref.back)];
    }

    /*
     * Проеверяет в какую сторону лицом карта, сразу после установки (для скорости).
     */
    public void CheckRotation()
    {
        // Between 90 and 270 degrees around Y the card shows its back, so a face-up card is
        // flipped to its back here and the reverse happens outside that range.
        if (transform.localRotation.eulerAngles.y >= 90 && transform.localRotation.eulerAngles.y <= 270)
        {
            if (isFace)
                SetImage();
        }
        else
        {
            if (!isFace)
                SetImage();
        }
    }

    /*
     * Переключатель лицевой стороны карты.
     */
    void SetImage()
    {
        // isFace records which sprite is showing, and it is toggled only together with the sprite
        // so the two never drift apart.
        if (!isFace)
        {
            childImage.overrideSprite = faceSprite;
        }
        else
        {
            childImage.overrideSprite = backSprite;
        }
        isFace = !isFace;
    }

    /*
     * Возвращает скорость движения карт.
     */
    float CardSmooth()
    {

        // Animation speed settings 0 and 1 map to 1500 and 2000, and any other value, including
        // unknown ones, maps to 2500.
        int speed = PlayerPrefs.GetInt(Key.animationSpeed);
        if (speed == 0)
            return 1500;
        else if (speed == 1)
            return 2000;
        else
            return 2500;
    }

    /*
     * Анимация карты.
     */
    private void Update()
    {
        // Если карту не держит игрок.
        if (!isPlayerDrag)
        {
        // Если карта двигается.
        if (isMove)
            {
                // Скорость.
                float d;
                // At the end of a game cards move at 5000 so the table clears quickly, whatever
                // the speed setting.
                if (table.isFinish)
                    d = 5000;
                else
                    d = cardSmooth;
                // Устанавливаем позицию карты.
                rectTranform.anchoredPosition = Vector3.SmoothDamp(rectTranform.anchoredPosition, targetPosition, ref buttonVelocity, 0.1f, d);
                // Устанавливаем поворот.
                transform.localRotation = Quaternion.RotateTowards(transform.localRotation, targetRotation, 0.5f * d * Time.deltaTime);
                // Устанавливаем размер.
                transform.localScale = Vector3.Lerp(transform.localScale, targetScale, 2f * d * Time.deltaTime);
                // Проверяем в какую сторону лицом.
                CheckRotation();
                // Если карта перемещена.
                if (transform.localPosition == targetPosition && transform.localRotation == targetRotation && transform.localScale == targetScale)
                {
                    // Останавливаем перемещение.
                    isMove = false;
                }
            }
        }
        // Если карту держит игрок.
        else
        {
                // Плавно перемещает карту за курсором мыши.
                transform.position = Vector3.SmoothDamp(transform.position, newPos, ref buttonVelocity, smoothTime);

        }
        
    }

    /*
     * Установка новой позиции для карты.
     */
    public void SetPosition(bool isSet, Vector3 newPosition, Quaternion newRotation, bool _isSmallSize)
    {
        // Останавливаем перемещение.
        isMove = false;
        // Сохраняем позицию.
        targetPosition = newPosition;
        // Сохраняем ротацию.
        targetRotation = newRotation;
        // Putting the card last among its siblings draws it on top of the cards already placed.
        transform.SetAsLastSibling();
        // Если карта маленькая (уменьшена).
        if (_isSmallSize)
        {
            // Устанавливаем новый маштаб.
            targetScale = smallScale;
        }
        else
        {
            // Even with isSet true the target values are stored first, so a later animation still
            // starts from the right targets.
            targetScale = new Vector3(1f, 1f, 1f);
        }

        // Если сразу устанавливаем новую позицию.
        if (isSet)
        {
            // Устанавливаем новый маштаб.
            if (_isSmallSize)
            {
                transform.localScale = smallScale;
            }
            else
            {
                transform.localScale = new Vector3(1f, 1f, 1f);
            }
            // Сохраняем информацию о маштабе.
            isSmallSize = _isSmallSize;
            // Перемещаем.
            rectTranform.anchoredPosition = targetPosition;
            // Поварачиваем.
            transform.localRotation = targetRotation;
            // Проверяем в какую сторону лицом.
            CheckRotation();
        }
        // Если карта будет медленно перемещена к новой позиции.
        else
        {
            // Сохраняем информацию о маштабе.
            isSmallSize = _isSmallSize;
            // Запускаем анимацию.
            isMove = true;
            // Воспроизводим звук.
            gm.soundManager.PlaySoundDeal();
        }
    }

    /*
     * Меняет позицию карты на позицию другого tranform компонента.
     */
    public void SetPositionOfTransform(Transform sourceTransform, Transform targetTranform, Quaternion _targetRotation)
    {
        // The target is stored in the source transform's local space, because Update applies it as
        // an anchored position.
        targetPosition = sourceTransform.InverseTransformPoint(targetTranform.position);
        targetRotation = _targetRotation;
        isMove = true;
    }

    /*
     * Разворачивает карту лицом или рубашкой.
     * isReturn - как вспомогательная переменная для метода RotateToBack
     */
    public void RotateToFront(bool isReturn)
    {
        // Если повернута рубашкой, поворачивается лицом.
        float vector = 0f;
        // An exact Y angle of 0 means the card faces one way and gets 180, and any other angle,
        // including values near 0, is sent to 0.
        if (transform.localRotation.eulerAngles.y == 0f)
        {
            vector = 180;
        }
        // Если повернута лицом, поворачивается рубашкой.
        Vector3 v = new Vector3(transform.localRotation.eulerAngles.x, vector, -1f * transform.localRotation.eulerAngles.z);
        targetRotation = Quaternion.Euler(v);
        isMove = true;

        // Если isReturn = true, запускается корутина, которая вернет карту обратно.
        if (isReturn)
        {
            // The original side is restored one second later by the coroutine.
            StartCoroutine(RotateToBack(vector));
        }
    }

    /*
     * Корутина для метода RotateToFront.
     * Возвращает карту обратно.
     */
    IEnumerator RotateToBack(float y)
    {
        // Меняем y на противоплохое значение.
        if (y == 0)
        {
            // y is flipped back, so a card sent to 180 returns to 0 and the other way round.
            y = 180;
        }
        else
        {
            y = 0;
        }
        /*
         * Задержка.
         * Запуск анимации происходит позже, через 1 секунду.
         */
        yield return new WaitForSeconds(1);
        // Осталбные действия аналогичны методу выше.
        Vector3 v = new Vector3(transform.localRotation.eulerAngles.x, y, -1f * transform.localRotation.eulerAngles.z);
        targetRotation = Quaternion.Euler(v);
        isMove = true;
    }

    /*
     * Метод срабатывает по нажатию кнопки.
     */
    public void OnPointerDown(PointerEventData eventData)
    {
    }

    /*
     * Запускает ход игрока при клике на карту.
     */
    public void OnPointerClick(PointerEventData eventData)
    {
        // Проверлет, может ли игрок ходить данной картой и на эту карту (условия карточной игры).
        if (table.humanControl.isPlayerCanMoveCard(this))
        {
            // То, что делает игрок для выбора карты (к примеру одна из вариаций).
            if (table.humanControl.selectedCardByPlayer == null)
            {
                // Stopping the animation first keeps Update from pulling the card back down from
                // its raised position.
                isMove = false;
                table.humanControl.selectedCardByPlayer = this;
                // The selected card is lifted 40 units to mark it, and UnselectCard lets the
                // animation bring it back.
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + 40, transform.localPosition.z);
            }
            else
            {
                // A second tap while a card is already selected plays this card and does not
                // switch the selection.
                TryCardTurn();
            }
        }
    }

    /*
     * Выполняется непосредственно перед перемещением.
     */
    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        // Расчитывает смещение курсора относительно карты.
        offset = (Vector2)transform.position - eventData.pressPosition;
    }

    /*
     * Вызывается при перемещении карты мышью.
     */
    public void OnDrag(PointerEventData eventData)
    {
        // Проверяет может ли игрок двигать карту.
        if (table.humanControl.isPlayerCanMoveCard(this))
        {
            // Расчитывает новую позицию карты.
            isPlayerDrag = true;
            // Z is 0 because the canvas is flat, and Update eases the card toward this point.
            newPos = new Vector3(eventData.position.x + offset.x, eventData.position.y + offset.y, 0);
        }
    }

    /*
     * То, что происходит по окончанию перемещения карты.
     * Здесь в основном происходит перевод действия перетаскивание карты в чистые ходы игрока.
     */
    public void OnEndDrag(PointerEventData eventData)
    {
        // Если карта двигалась, то есть не выполнялся клик мышью
        if (isPlayerDrag)
        {

            // Если это действительно перетаскивание.
            isPlayerDrag = false;
            // Если дернул вниз, возвращает карту.
            if (transform.localPosition.y < 0)
            {
                UnselectCard();
            }
            // Оставил карту внутри поля стола.
            else
            {
                // Определяет фланг, к которой расположена карта, куда ее положил игрок.
                int nPosition = GetCardPosition();
                // Если карта расположена к отбивающей стороне.
                if (nPosition >= 0 && GameState.isDefence(table.state) && nPosition < table.atackSet.cardControls.Count && !table.defSet.addresses.Contains(nPosition))//все карты не побиты
                {
                    // Проверяет, может ли эта карта отбить ту, куда ее положили.
                    // она игровая и она бьет.
                    if (table.isCardMatchForDef(card, table.atackSet.cardControls[nPosition].card))
                    {
                        // Начинает ход отбиться.
                        humanControl.DefenceTurn(card, nPosition);
                    }
                    else
                    {
                        UnselectCard();
                    }
                }
                // Если карта расположена к атующей стороне.
                else
                {
                    TryCardTurn();
                }
            }
        }
        else
        {
            // Ending a drag that never moved only clears the selection.
            UnselectCard();
        }
    }

    /*
     * Разделяет поле относительно направления экрана на две стороны.
     * Может вернуть -1 если карта отпущена вне определенной зоны.
     * То, о чем идет речь не является картой из колоды, а такой же картой игрока, которая перетаскивается.
     * Определяет положение карты в зоне для атака (игрока к примеру).
     */
    int GetCardPosition()
    {
        // компонент AnchorControl зоны атаки.
        AnchorControl anchorControl = table.atackSet.GetComponent<AnchorControl>();
        // Если экран вертикального положения
        if (!gm.isLandscapeOrientation)
        {
            // Horizontal - горизонтально, vertical - вертикальный.
            float minX = Screen.width * anchorControl.verticalMinX;
            float maxX = Screen.width * anchorControl.verticalMaxX;
            // In portrait the upper half is split into three equal columns, so x1 and x2 are the
            // borders between slots 0, 1 and 2.
            float x1 = minX + (maxX - minX) / 3;
            float x2 = minX + ((maxX - minX) / 3) * 2;
            float minY = Screen.height * anchorControl.verticalMinY;
            float maxY = Screen.height * anchorControl.verticalMaxY;
            float middleY = (minY + maxY) / 2;
            // Если карта находится над игровой зоной.
            if (rectTranform.position.y > minY && rectTranform.position.y < maxY)
            {
                // Если карта находится на верхней половине игровой зоны.
                if (rectTranform.position.y > middleY)
                {
                    // Если карта находится на отбивающей зоне.
                    if (rectTranform.position.x > minX && rectTranform.position.x < maxX)
                    {
                        // Определяет, к какой карте карта игрока была отпущена ближе.
                        if (rectTranform.position.x < x1)
                            return 0;
                        if (rectTranform.position.x < x2)
                            return 1;
                        return 2;
                    }
                }
                else
                {
                    // Если карта находится на атакующей зоне.
                    int n = 3;
                    // The lower half holds slots from 3 upward, with 3 columns normally and count
                    // minus 3 columns when more than six attack cards exist, for example 8 cards
                    // give 5 columns.
                    if (table.atackSet.cardControls.Count > 6)
                    {
                        n = table.atackSet.cardControls.Count - 3;
                    }
                    for (int i = 0; i < n; i++)
                    {
                        // Column i covers up to minX plus width times (i+1)/n, so a point left of
                        // minX still lands in the first column.
                        if (rectTranform.position.x < minX + (maxX - minX) / n * (i + 1))
                        {
                            return i + 3;
                        }
                    }
                }
            }
        }
        // Если экран горизонтального положения. Та же теория.
        else
        {
            float minX = Screen.width * anchorControl.horizontalMinX;
            float maxX = Screen.width * anchorControl.horizontalMaxX;
            // In landscape all slots sit in one row of at least 6 columns, growing to the attack
            // card count when it is above six.
            int n = 6;
            if (table.atackSet.cardControls.Count > 6)
            {
                n = table.atackSet.cardControls.Count;
            }
            for (int i = 0; i < n; i++)
            {
                if (rectTranform.position.x < minX + (maxX - minX) / n * (i + 1))
                {
                    return i;
                }
            }
        }
        // -1 means the drop was outside every zone, and the caller then treats it as an attack or
        // transfer attempt.
        return -1;
    }

    /*
     * Убирает выделение с карты, выбранной игроком.
     */
    public void UnselectCard()
    {
        // Устанавливает карту на игровое место.
        isMove = true;
        // Устанавливает то, не удерживает ли игрок карту.
        isPlayerDrag = false;
        // Устанавливает то, что карта не выбрана игроком.
        table.humanControl.selectedCardByPlayer = null;
    }

    /*
     * Пытается сходить картой.
     */
    public void TryCardTurn()
    {
        if (!GameState.isDefence(table.state))
        {
            // Если карта может атаковать, то ходит картой.
            if (table.isCardMatchForAtack(card))
                humanControl.AtackTurn(card, false);
            // Если нет, карта возвращается на исходную позицию.
            else
                UnselectCard();
        }
        else
        {
            // Проверяет может ли карта игрока отбивать все карты карты на столике.
            int nPosition = table.isCardMatchForDef(card);
            // Может ли карта перевести.
            if (table.isCardMatchForTransfer(card))
            {
                // Если может отбиться и перевести, то игрока спрашивают, что он хочет сделать.
                if (nPosition >= 0)
                {
                    // When both transfer and defence are possible, the player's turn is paused
                    // until the dialog answer arrives through ChoiceResult.
                    table.humanControl.PausePlayerTurn();
                    gm.gameboard.ShowTransferOrDefend(this);
                }
                else
                    humanControl.AtackTurn(card, true);
            }
            // Если карта может отбиться.
            else if (nPosition >= 0)
                humanControl.DefenceTurn(card, nPosition);
            else
                UnselectCard();
        }
    }

    /// <summary>
    /// Answer from the transfer-or-defend dialog. Defence targets the slot TryCardTurn found.
    /// </summary>
    public void ChoiceResult(bool isTransfer)
    {
        if (isTransfer)
            humanControl.AtackTurn(card, isTransfer);
        else
            humanControl.DefenceTurn(card, table.isCardMatchForDef(card));
    }
}
