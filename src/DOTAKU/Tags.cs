namespace DOTAKU
{
    /// <summary>
    /// Members have no explicit values, so each one's number comes from its position: gore is 0,
    /// sexualViolence is 1, and so on. Inserting, removing or reordering a member renumbers every
    /// member after it. Any stored or serialized numeric value would then map to a different tag,
    /// because Newtonsoft.Json writes enums as numbers unless a string converter is used. Add new
    /// tags only at the end, or assign explicit values.
    /// </summary>
    public enum Tags
    {
        // разные
        gore,                                     // Гоpe
        /// <summary>
        /// The grouping comments only organise the source. The enum itself has no category
        /// boundaries, so code cannot tell a genre from a theme by value.
        /// </summary>
        sexualViolence,                           // Непристойное насилие
        fourKoma,                                 // 4-koma
        adaptation,                               // Адаптация
        anthology,                                // Антология
        awardWinning,                             // Получивший премию
        doujinshi,                                // Додзинси
        fanColored,                               // Раскрашенный фанатами
        fullColor,                                // Полноцветный
        longStrip,                                // Длинная полоса
        officialColored,                          // Официальная раскраска
        oneshot,                                  // Ваншот
        selfPublished,                            // Самиздат
        webComic,                                 // Веб-комикс

        // жанры
        action,                                   // Действие
        /// <summary>
        /// This is the first genre after action. Its value depends on the count of the
        /// miscellaneous tags above it, so adding a tag there shifts all genres.
        /// </summary>
        adventure,                                // Приключение
        boysLove,                                 // Любовь мальчиков
        comedy,                                   // Комедия
        crime,                                    // Преступление
        drama,                                    // Драма
        fantasy,                                  // Фэнтези
        girlsLove,                                // Любовь девочек
        historical,                               // Исторический
        horror,                                   // Ужас
        isekai,                                   // Исекай
        magicalGirls,                             // Магические девочки
        mecha,                                    // Меха
        medical,                                  // Медицинский
        mystery,                                  // Загадочность
        psychological,                            // Психологический
        philosophical,                            // Философский
        romance,                                  // Романтика
        sciFi,                                    // Научная фантастика
        sliceOfLife,                              // Отрезок жизни
        sports,                                   // Спорт
        superhero,                                // Супергерой
        thriller,                                 // Триллер
        tragedy,                                  // Трагедия
        wuxia,                                    // Уся

        // тематические
        aliens,                                   // Инопланетяне
        /// <summary>
        /// This is the first theme after aliens. Its numeric value depends on every preceding
        /// member.
        /// </summary>
        animals,                                  // Животные
        cooking,                                  // Приготовление
        crossdressing,                            // Переодевание
        delinquents,                              // Правонарушители
        demons,                                   // Демоны
        genderswap,                               // Смена гендера
        gyaru,                                    // Гьяру
        ghosts,                                   // Призраки
        harem,                                    // Гарем
        incest,                                   // Инцест
        loli,                                     // Лоли
        mafia,                                    // Мафия
        magic,                                    // Магия
        martialArts,                              // Боевые искусства
        military,                                 // Военный
        monsterGirls,                             // Девочки-монстры
        monsters,                                 // Монстры
        music,                                    // Музыка
        ninja,                                    // Ниндзя
        officeWorkers,                            // Офисные работники
        police,                                   // Полиция
        postApocalyptic,                          // Пост-апокалиптика
        reincarnation,                            // Перерождение
        reverseHarem,                             // Обратный гарем
        samurai,                                  // Самурай
        schoolLife,                               // Школьная жизнь
        shota,                                    // Шота
        supernatural,                             // Сверхъестественно
        survival,                                 // Выживание
        timeTravel,                               // Путешествие во времени
        traditionalGames,                         // Традиционные игры
        vampires,                                 // Вампиры
        videoGames,                               // Видеоигры
        villainess,                               // Злоумышленница
        virtualReality,                           // Виртуальная реальность
        /// <summary>
        /// The trailing comma is allowed in C#. It lets a new last member be added without touching
        /// this line.
        /// </summary>
        zombies,                                  // Зомби
    }
}
